/*
 * Builds the property-grid entries for a toggle button that shows a different text, text colour,
 * button colour and animation for each state of its parameter. The constructor registers readable
 * names for all ten compound properties, then builds one ordered list. Two private helpers produce
 * the paired text and animation entries, so each True/False pair differs only in property name and
 * description.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Property-grid metadata for a button that toggles a boolean parameter, with its own text,
    /// colours and animation for each state.
    /// </summary>
    internal class ToggleButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public ToggleButtonTypeDescriptor(ToggleButtonDescriptor descriptor)
        {
            // These ten mappings are added before the list below, where the shown names are looked
            // up with GetDisplayablePropertyName.
            AddPropertyNameMapping(nameof(ToggleButtonDescriptor.ReverseLogic), "Reverse Logic");
            AddPropertyNameMapping(nameof(ToggleButtonDescriptor.TrueText), "True Text");
            AddPropertyNameMapping(nameof(ToggleButtonDescriptor.FalseText), "False Text");
            AddPropertyNameMapping(nameof(ToggleButtonDescriptor.TrueTextColor), "True Text Color");
            AddPropertyNameMapping(nameof(ToggleButtonDescriptor.FalseTextColor), "False Text Color");
            AddPropertyNameMapping(nameof(ToggleButtonDescriptor.TrueButtonColor), "True Button Color");
            AddPropertyNameMapping(nameof(ToggleButtonDescriptor.FalseButtonColor), "False Button Color");
            AddPropertyNameMapping(nameof(ToggleButtonDescriptor.TrueAnimation), "True Animation");
            AddPropertyNameMapping(nameof(ToggleButtonDescriptor.FalseAnimation), "False Animation");
            // FontSize gets its name mapped here, but its entry comes from the base's
            // CreateButtonFontSizePropertyDescriptor.
            AddPropertyNameMapping(nameof(ToggleButtonDescriptor.FontSize), "Font Size");
            // The list runs as follows: the True/False texts, colours and animations in the
            // Appearance category, then font size, then ReverseLogic in Behavior with default
            // false, then the update, device, parameter, size and location entries.
            InitializePropertyDescriptors(new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreateTextPropertyDescriptor(nameof(ToggleButtonDescriptor.TrueText), "The text on the button while the parameter is True."),
                CreateTextPropertyDescriptor(nameof(ToggleButtonDescriptor.FalseText), "The text on the button while the parameter is False."),
                CreateColoredPropertyDescriptor(typeof(ToggleButtonDescriptor), AppearanceCategoryName, nameof(ToggleButtonDescriptor.TrueTextColor),
                    GetDisplayablePropertyName(nameof(ToggleButtonDescriptor.TrueTextColor)), "The color of the text while the parameter is True."),
                CreateColoredPropertyDescriptor(typeof(ToggleButtonDescriptor), AppearanceCategoryName, nameof(ToggleButtonDescriptor.FalseTextColor),
                    GetDisplayablePropertyName(nameof(ToggleButtonDescriptor.FalseTextColor)), "The color of the text while the parameter is False."),
                CreateColoredPropertyDescriptor(typeof(ToggleButtonDescriptor), AppearanceCategoryName, nameof(ToggleButtonDescriptor.TrueButtonColor),
                    GetDisplayablePropertyName(nameof(ToggleButtonDescriptor.TrueButtonColor)), "The color of the button while the parameter is True."),
                CreateColoredPropertyDescriptor(typeof(ToggleButtonDescriptor), AppearanceCategoryName, nameof(ToggleButtonDescriptor.FalseButtonColor),
                    GetDisplayablePropertyName(nameof(ToggleButtonDescriptor.FalseButtonColor)), "The color of the button while the parameter is False."),
                CreateAnimationPropertyDescriptor(nameof(ToggleButtonDescriptor.TrueAnimation), "The images shown while the parameter is True."),
                CreateAnimationPropertyDescriptor(nameof(ToggleButtonDescriptor.FalseAnimation), "The images shown while the parameter is False."),
                CreateButtonFontSizePropertyDescriptor(typeof(ToggleButtonDescriptor)),
                CreatePropertyDescriptorDefaultDisplayName(typeof(ToggleButtonDescriptor), typeof(bool), BehaviorCategoryName,
                    nameof(ToggleButtonDescriptor.ReverseLogic), "When True, the button is pressed while the parameter is False.", false),
                CreateUpdateContinuouslyPropertyDescriptor(typeof(ToggleButtonDescriptor)),
                CreateUpdatePriorityPropertyDescriptor(typeof(ToggleButtonDescriptor)),
                CreateDevicePropertyDescriptor(typeof(ToggleButtonDescriptor)),
                CreateParameterNamePropertyDescriptor(typeof(ToggleButtonDescriptor)),
                CreateSizePropertyDescriptor(typeof(ToggleButtonDescriptor)),
                CreateLocationPropertyDescriptor(typeof(ToggleButtonDescriptor))
            }.ToArray()));
        }

        /// <summary>
        /// Text entries are typed LocalizedString and placed in Appearance under the display name
        /// from the mappings; only the property name and description vary between the True and
        /// False texts.
        /// </summary>
        private PropertyDescriptor CreateTextPropertyDescriptor(string propertyName, string description)
        {
            return CreatePropertyDescriptor(typeof(ToggleButtonDescriptor), typeof(LocalizedString), AppearanceCategoryName, propertyName,
                GetDisplayablePropertyName(propertyName), description);
        }

        /// <summary>
        /// An overload beside the base's CreateAnimationPropertyDescriptor(Type). This one takes a
        /// property name, so each state's animation gets its own AnimationPropertyEditor entry in
        /// Appearance; the base form takes only the descriptor type.
        /// </summary>
        private PropertyDescriptor CreateAnimationPropertyDescriptor(string propertyName, string description)
        {
            return CreatePropertyDescriptorCustomEditor(typeof(ToggleButtonDescriptor), typeof(Animation), typeof(AnimationPropertyEditor),
                typeof(PropertyEditor), AppearanceCategoryName, propertyName, GetDisplayablePropertyName(propertyName), description);
        }
    }
}
