/*
 * Builds the property-grid entries for an image chosen by a parameter's value: four readable names
 * are registered, then one ordered list is handed to the base class. The two animation entries use
 * custom editors and sit in the Data category, ahead of the appearance, update, device and
 * parameter entries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Property-grid metadata for an image that switches with its parameter's value.
    /// </summary>
    internal class SwitchableImageTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public SwitchableImageTypeDescriptor(SwitchableImageDescriptor descriptor)
        {
            // Readable names for the four properties whose code names run words together; they are
            // registered before any entry is built.
            AddPropertyNameMapping(nameof(SwitchableImageDescriptor.AnimationMappings), "Animation Mappings");
            AddPropertyNameMapping(nameof(SwitchableImageDescriptor.ElseAnimation), "Else Animation");
            AddPropertyNameMapping(nameof(SwitchableImageDescriptor.StretchToFit), "Stretch To Fit");
            AddPropertyNameMapping(nameof(SwitchableImageDescriptor.RotationAngle), "Rotation Angle");
            // AnimationMappings is edited as a Dictionary<string, Animation> through
            // AnimationsPropertyEditor, and ElseAnimation as a single Animation through
            // AnimationPropertyEditor. Both ask GetDisplayablePropertyName for their shown names
            // after the mappings above are in place. The help entry comes from
            // CreateSidHelpInformationPropertyDescriptor, not the
            // CreateHelpInformationPropertyDescriptor the static image uses.
            InitializePropertyDescriptors(new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptorCustomEditor(typeof(SwitchableImageDescriptor), typeof(System.Collections.Generic.Dictionary<string, Animation>),
                    typeof(AnimationsPropertyEditor), typeof(PropertyEditor), DataCategoryName, nameof(SwitchableImageDescriptor.AnimationMappings),
                    GetDisplayablePropertyName(nameof(SwitchableImageDescriptor.AnimationMappings)), "The animation shown for each value of the parameter."),
                CreatePropertyDescriptorCustomEditor(typeof(SwitchableImageDescriptor), typeof(Animation), typeof(AnimationPropertyEditor),
                    typeof(PropertyEditor), DataCategoryName, nameof(SwitchableImageDescriptor.ElseAnimation),
                    GetDisplayablePropertyName(nameof(SwitchableImageDescriptor.ElseAnimation)), "The animation shown for the values that have none of their own."),
                CreatePropertyDescriptorDefaultDisplayName(typeof(SwitchableImageDescriptor), typeof(bool), AppearanceCategoryName,
                    nameof(SwitchableImageDescriptor.StretchToFit), "Determines if the image is stretched to the size of the component.", false),
                CreateRotationAnglePropertyDescriptor(typeof(SwitchableImageDescriptor)),
                CreatePropertyDescriptorDefaultDisplayName(typeof(SwitchableImageDescriptor), typeof(FlipOrientation), AppearanceCategoryName,
                    nameof(SwitchableImageDescriptor.Flip), "Flips the image horizontally or vertically.", FlipOrientation.None),
                CreateUpdateContinuouslyPropertyDescriptor(typeof(SwitchableImageDescriptor)),
                CreateUpdatePriorityPropertyDescriptor(typeof(SwitchableImageDescriptor)),
                CreateDevicePropertyDescriptor(typeof(SwitchableImageDescriptor)),
                CreateParameterNamePropertyDescriptor(typeof(SwitchableImageDescriptor)),
                CreateSidHelpInformationPropertyDescriptor(typeof(SwitchableImageDescriptor)),
                CreateSizePropertyDescriptor(typeof(SwitchableImageDescriptor)),
                CreateLocationPropertyDescriptor(typeof(SwitchableImageDescriptor))
            }.ToArray()));
        }
    }
}
