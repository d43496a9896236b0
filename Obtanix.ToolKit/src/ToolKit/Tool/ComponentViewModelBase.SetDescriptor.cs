using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
    public abstract partial class ComponentViewModelBase
    {
        /// <summary>
        /// Follows another descriptor (or none): a view model that shows several set-ups of its
        /// control in turn (a trend chart choosing a configuration) hears the changes of the one
        /// shown.
        /// </summary>
        protected void SetDescriptor(INotifyPropertyChanged descriptor)
        {
            if (Descriptor != null)
            {
                Descriptor.PropertyChanged -= OnDescriptorPropertyChanged;
            }
            Descriptor = descriptor;
            if (Descriptor != null && !IsDisposed)
            {
                Descriptor.PropertyChanged += OnDescriptorPropertyChanged;
            }
        }
    }
}
