/*
 * Builds the property grid entries for a tool label, covering how its text looks and where the
 * label sits. The constructor registers display names first, then assembles the descriptors in a
 * fixed order and hands them to the base class. Text, colour, alignment and font get their own
 * helper methods here. Rotation, help, size and location come from base class helpers given the
 * label descriptor's type. How the text is edited depends on whether a localization add-in is
 * assigned.
 */
using Obtanix.Localize;
using Obtanix.ToolKit.Alignment;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Descriptor for a WPF tool label.
    /// </summary>
    internal class ToolLabelTypeDescriptor
        : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolLabelTypeDescriptor"/> class.
        /// </summary>
        /// <param name="descriptor"></param>
        public ToolLabelTypeDescriptor(ToolLabelDescriptor descriptor)
        {
            // Registered before GetPropertyDescriptors because the helpers look the display names
            // up; TextAlign shows as Text Alignment and RotationAngle as Rotation Angle.
            AddPropertyNameMapping("Text", "Text");
            AddPropertyNameMapping("TextColor", "Text Color");
            AddPropertyNameMapping("TextAlign", "Text Alignment");
            AddPropertyNameMapping("Font", "Font");
            AddPropertyNameMapping("RotationAngle", "Rotation Angle");

            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(ToolLabelDescriptor descriptor)
        {
            // The collection initializer fixes the order the entries are created in; the base
            // class helpers for rotation, help, size and location take the owning type,
            // ToolLabelDescriptor, instead of a property name.
            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>
            {
                CreateTextPropertyDescriptor(),
                CreateTextColorPropertyDescriptor(),
                CreateTextAlignPropertyDescriptor(),
                CreateFontPropertyDescriptor(),
                CreateRotationAnglePropertyDescriptor(typeof(ToolLabelDescriptor)),
                CreateHelpInformationPropertyDescriptor(typeof(ToolLabelDescriptor)),
                CreateSizePropertyDescriptor(typeof(ToolLabelDescriptor)),
                CreateLocationPropertyDescriptor(typeof(ToolLabelDescriptor))
            };

            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }

        private PropertyDescriptor CreateTextPropertyDescriptor()
        {
            // With a localization add-in, the text is an ordinary LocalizedString entry; without
            // one, it is edited through MultilineStringEditor. AddInAssigned is read each time
            // this type descriptor is built, so the choice follows the add-in's state at that
            // moment.
            if (LocalizationProvider.AddInAssigned)
            {
                return CreatePropertyDescriptor(typeof(ToolLabelDescriptor),
                                            typeof(LocalizedString),
                                            AppearanceCategoryName,
                                            "Text",
                                            GetDisplayablePropertyName("Text"),
                                            "The text of the label.",
                                            true);
            }
            else
            {
                return CreatePropertyDescriptorCustomEditor(typeof(ToolLabelDescriptor),
                                            typeof(LocalizedString),
                                            typeof(MultilineStringEditor),
                                            typeof(PropertyEditor),
                                            AppearanceCategoryName,
                                            "Text",
                                            GetDisplayablePropertyName("Text"),
                                            "The text of the label.");
            }
        }

        private PropertyDescriptor CreateTextColorPropertyDescriptor()
        {
            // KnownColor.ControlText is passed to the colour helper along with the name, display
            // name and description; the plot's Color entry in PlotTypeDescriptor passes no known
            // colour.
            return CreateColoredPropertyDescriptor(typeof(ToolLabelDescriptor),
                                                   AppearanceCategoryName,
                                                   "TextColor",
                                                   GetDisplayablePropertyName("TextColor"),
                                                   "Color of the label text.",
                                                   KnownColor.ControlText);
        }

        private PropertyDescriptor CreateTextAlignPropertyDescriptor()
        {
            // TextAlign is a SerializableContentAlignment edited with
            // SerializableContentAlignmentEditor; ToolLabelView reads its horizontal and vertical
            // parts to place the text.
            return CreatePropertyDescriptorCustomEditor(typeof(ToolLabelDescriptor),
                                            typeof(SerializableContentAlignment),
                                            typeof(SerializableContentAlignmentEditor),
                                            typeof(PropertyEditor),
                                            AppearanceCategoryName,
                                            "TextAlign",
                                            GetDisplayablePropertyName("TextAlign"),
                                            "Determines the position of the text within the label.");
        }

        private PropertyDescriptor CreateFontPropertyDescriptor()
        {
            // Font is a SerializableFont with its own editor; ToolLabelView turns its family,
            // bold, italic, underline and strikethrough settings into text block properties.
            return CreatePropertyDescriptorCustomEditor(typeof(ToolLabelDescriptor),
                                                typeof(SerializableFont),
                                                typeof(SerializableFontEditor),
                                                typeof(PropertyEditor),
                                                AppearanceCategoryName,
                                                "Font",
                                                GetDisplayablePropertyName("Font"),
                                                "The font used to display text in the label.");
        }
    }
}
