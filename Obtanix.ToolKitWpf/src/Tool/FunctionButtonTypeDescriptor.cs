/*
 * Builds the property-grid description of a function button descriptor. The constructor registers
 * display names with AddPropertyNameMapping first and then creates the descriptor collection in
 * the order listed. One entry asks GetDisplayablePropertyName for its name while the list is
 * built, so the mappings are already in place at that point.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Property-grid metadata for a button that runs a device function.
    /// </summary>
    internal class FunctionButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public FunctionButtonTypeDescriptor(FunctionButtonDescriptor descriptor)
        {
            AddPropertyNameMapping(nameof(FunctionButtonDescriptor.ButtonText), "Button Text");
            AddPropertyNameMapping(nameof(FunctionButtonDescriptor.TextColor), "Text Color");
            AddPropertyNameMapping(nameof(FunctionButtonDescriptor.ButtonColor), "Button Color");
            AddPropertyNameMapping(nameof(FunctionButtonDescriptor.FontSize), "Font Size");
            AddPropertyNameMapping(nameof(FunctionButtonDescriptor.ConfirmationMessage), "Confirmation Message");
            // ParameterName is given the display name Function Name for this control.
            AddPropertyNameMapping(nameof(FunctionButtonDescriptor.ParameterName), "Function Name");
            // The collection keeps the order of this list. The confirmation message is the only
            // entry built inline here: it is typed as LocalizedFunctionConfirmationMessage, placed
            // in the behaviour category and given its own description text.
            InitializePropertyDescriptors(new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreateButtonTextPropertyDescriptor(typeof(FunctionButtonDescriptor)),
                CreateButtonTextColorPropertyDescriptor(typeof(FunctionButtonDescriptor)),
                CreateButtonColorPropertyDescriptor(typeof(FunctionButtonDescriptor)),
                CreateButtonFontSizePropertyDescriptor(typeof(FunctionButtonDescriptor)),
                CreateAnimationPropertyDescriptor(typeof(FunctionButtonDescriptor)),
                CreatePropertyDescriptor(typeof(FunctionButtonDescriptor), typeof(LocalizedFunctionConfirmationMessage), BehaviorCategoryName,
                    nameof(FunctionButtonDescriptor.ConfirmationMessage), GetDisplayablePropertyName(nameof(FunctionButtonDescriptor.ConfirmationMessage)),
                    "The message the user confirms before a function that asks for confirmation runs."),
                CreateDevicePropertyDescriptor(typeof(FunctionButtonDescriptor)),
                CreateParameterNamePropertyDescriptor(typeof(FunctionButtonDescriptor)),
                CreateSidHelpInformationPropertyDescriptor(typeof(FunctionButtonDescriptor)),
                CreateSizePropertyDescriptor(typeof(FunctionButtonDescriptor)),
                CreateLocationPropertyDescriptor(typeof(FunctionButtonDescriptor))
            }.ToArray()));
        }
    }
}
