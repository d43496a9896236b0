/*
 * Supplies the property grid with the editable properties of a momentary button descriptor. The
 * constructor builds a fixed list of property descriptors and passes it to the base class's
 * InitializePropertyDescriptors. Most entries come from shared base-class factory methods keyed on
 * the descriptor type. The parameter name is the one entry built by hand: it uses a filtered
 * editor in the data category, and the overridden GetDisplayablePropertyName shows it under
 * another label.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using Obtanix.Sid.Descriptors;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    class MomentaryButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public MomentaryButtonTypeDescriptor(MomentaryButtonDescriptor descriptor)
        {
            // The descriptor argument is only used inside nameof expressions, which are resolved
            // at compile time, so its value is never read here. Even a null descriptor produces
            // the same collection.
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(MomentaryButtonDescriptor descriptor)
        {
            // The list is turned into an array because that is the form
            // PropertyDescriptorCollection's constructor takes. The entries keep the order written
            // here.
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreateButtonTextPropertyDescriptor(typeof(MomentaryButtonDescriptor)),
                CreateButtonTextColorPropertyDescriptor(typeof(MomentaryButtonDescriptor)),
                CreateButtonColorPropertyDescriptor(typeof(MomentaryButtonDescriptor)),
                CreateButtonFontSizePropertyDescriptor(typeof(MomentaryButtonDescriptor)),
                CreateAnimationPropertyDescriptor(typeof(MomentaryButtonDescriptor)),
                CreateDevicePropertyDescriptor(typeof(MomentaryButtonDescriptor)),
                CreatePropertyDescriptorCustomEditor(
                        typeof(MomentaryButtonDescriptor),
                        typeof(ParameterName),
                        typeof(FilteredParameterDescriptorEditor),
                        typeof(PropertyEditor),
                        DataCategoryName,
                        nameof(descriptor.ParameterName),
                        GetDisplayablePropertyName(nameof(descriptor.ParameterName)),
                        "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application."
                    ),
                CreateSidHelpInformationPropertyDescriptor(typeof(MomentaryButtonDescriptor)),
                CreateLocationPropertyDescriptor(typeof(MomentaryButtonDescriptor)),
                CreateSizePropertyDescriptor(typeof(MomentaryButtonDescriptor))
            }.ToArray());
        }

        public override string GetDisplayablePropertyName(string propertyName)
        {
            switch (propertyName)
            {
                // The descriptor's ParameterName is shown as "Function Name". This label is also
                // what the parameter-name entry above receives, since GetPropertyDescriptors calls
                // this override.
                case nameof(MomentaryButtonDescriptor.ParameterName):
                    return "Function Name";
                default:
                    // Every other property falls through to the base class's naming.
                    return base.GetDisplayablePropertyName(propertyName);
            }
        }
    }
}
