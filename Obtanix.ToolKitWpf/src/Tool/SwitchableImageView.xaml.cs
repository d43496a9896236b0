/*
 * Supplies the code-behind for a XAML view whose Dispose releases its _animation element. It also
 * defines a type descriptor that exposes one string property, Name, of a SwitchablePanel under a
 * "Panel Properties" category. The descriptor first registers the Name mapping and then builds its
 * descriptor collection from it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for SwitchableImageView.xaml
    /// </summary>
    public partial class SwitchableImageView : IDisposable
    {
        #region Constructors

        public SwitchableImageView()
        {
            // InitializeComponent loads the markup for this partial class and must run before the
            // view is used.
            InitializeComponent();
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            // Calls Dispose on _animation without a null check, so the view must have been fully
            // constructed before Dispose is called.
            _animation.Dispose();
        }

        #endregion
    }

    [SuppressMessage("Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "The class is instantiated using reflection.")]
    internal class SwitchablePanelTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        #region Constructors

        [SuppressMessage("Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Calling GetPropertyDescriptors Function. It does not call an overridable property.")]
        public SwitchablePanelTypeDescriptor(SwitchablePanel switchablePanel)
        {
            // Registers the Name mapping before the descriptors are built, because
            // GetPropertyDescriptors resolves the shown label through
            // GetDisplayablePropertyName("Name").
            AddPropertyNameMapping("Name", "Name");

            InitializePropertyDescriptors(GetPropertyDescriptors(switchablePanel));
        }

        #endregion

        #region Methods

        private System.ComponentModel.PropertyDescriptorCollection GetPropertyDescriptors(SwitchablePanel switchablePanel)
        {
            System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor> descriptorList = new System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor>();

            descriptorList.Add(CreatePropertyDescriptor(
                typeof(SwitchablePanel),
                typeof(string),
                "Panel Properties",
                "Name",
                GetDisplayablePropertyName("Name"),
                "Name of the panel.",
                null,
                null,
                false,
                false));

            // The resulting collection holds exactly one descriptor, the Name property.
            return new System.ComponentModel.PropertyDescriptorCollection(descriptorList.ToArray());
        }

        #endregion
    }
}
