/*
 * Builds the property-grid entries for a fixed image: the constructor registers readable names for
 * two compound properties, then hands the base class one ordered list of descriptors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Property-grid metadata for a fixed image (or animation) on a page.
    /// </summary>
    internal class StaticImageTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public StaticImageTypeDescriptor(StaticImageDescriptor descriptor)
        {
            // Display names for the two properties whose code names run words together.
            AddPropertyNameMapping(nameof(StaticImageDescriptor.StretchToFit), "Stretch To Fit");
            AddPropertyNameMapping(nameof(StaticImageDescriptor.RotationAngle), "Rotation Angle");
            // The appearance entries carry their defaults (not stretched, no flip); unlike the
            // switchable image, the list has no device, parameter or update entries.
            InitializePropertyDescriptors(new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreateAnimationPropertyDescriptor(typeof(StaticImageDescriptor)),
                CreatePropertyDescriptorDefaultDisplayName(typeof(StaticImageDescriptor), typeof(bool), AppearanceCategoryName,
                    nameof(StaticImageDescriptor.StretchToFit), "Determines if the image is stretched to the size of the component.", false),
                CreateRotationAnglePropertyDescriptor(typeof(StaticImageDescriptor)),
                CreatePropertyDescriptorDefaultDisplayName(typeof(StaticImageDescriptor), typeof(FlipOrientation), AppearanceCategoryName,
                    nameof(StaticImageDescriptor.Flip), "Flips the image horizontally or vertically.", FlipOrientation.None),
                CreateHelpInformationPropertyDescriptor(typeof(StaticImageDescriptor)),
                CreateSizePropertyDescriptor(typeof(StaticImageDescriptor)),
                CreateLocationPropertyDescriptor(typeof(StaticImageDescriptor))
            }.ToArray()));
        }
    }
}
