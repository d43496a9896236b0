/*
 * Supplies the property-grid entries for a run button descriptor: appearance entries from shared
 * base-class helpers, then the process command and its arguments, help information, size and
 * location.
 */
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    class RunButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public RunButtonTypeDescriptor(RunButtonDescriptor descriptor)
        {
            // Unlike the round gauge, no display-name mappings are registered before the list is
            // built.
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        /// <summary>
        /// Creates the property descriptors that should be displayed in the
        /// Tool authoring tool.
        /// </summary>
        /// <returns>
        /// A <see cref="PropertyDescriptorCollection"/> that contains the property 
        /// descriptors.
        /// </returns>
        private PropertyDescriptorCollection GetPropertyDescriptors(RunButtonDescriptor descriptor)
        {
            var descriptors = new System.Collections.Generic.List<PropertyDescriptor>();

            descriptors.Add(CreateButtonTextPropertyDescriptor(typeof(RunButtonDescriptor)));
            descriptors.Add(CreateButtonTextColorPropertyDescriptor(typeof(RunButtonDescriptor)));
            descriptors.Add(CreateButtonColorPropertyDescriptor(typeof(RunButtonDescriptor)));
            descriptors.Add(CreateButtonFontSizePropertyDescriptor(typeof(RunButtonDescriptor)));
            descriptors.Add(CreateAnimationPropertyDescriptor(typeof(RunButtonDescriptor)));
            // Command keeps its default display name and has no default value. CommandArguments
            // gets the explicit display name "Command Arguments" and a description marking it
            // optional. Both are plain strings in the data category.
            descriptors.Add(CreatePropertyDescriptorDefaultDisplayName(typeof(RunButtonDescriptor), typeof(string), DataCategoryName, nameof(RunButtonDescriptor.Command), "Process to be run.", null));
            descriptors.Add(CreatePropertyDescriptor(typeof(RunButtonDescriptor), typeof(string), DataCategoryName, nameof(RunButtonDescriptor.CommandArguments), "Command Arguments", "Process arguments (optional).", null, null, false, false));
            descriptors.Add(CreateHelpInformationPropertyDescriptor(typeof(RunButtonDescriptor)));
            // Size is listed before Location here, the reverse of the round gauge.
            descriptors.Add(CreateSizePropertyDescriptor(typeof(RunButtonDescriptor)));
            descriptors.Add(CreateLocationPropertyDescriptor(typeof(RunButtonDescriptor)));

            return new PropertyDescriptorCollection(descriptors.ToArray());
        }
    }
}
