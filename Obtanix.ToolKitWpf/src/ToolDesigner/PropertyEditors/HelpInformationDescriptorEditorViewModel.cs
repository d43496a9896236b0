namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using ActiproSoftware.Windows.Controls.Grids.PropertyData;
    using Obtanix.Localize;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// Edits the help of one control, or of every selected control at once (a merged property
    /// model): its text and link. Whether the text may come from the device is decided by the
    /// kind of help.
    /// </summary>
    public abstract class HelpInformationDescriptorEditorViewModel : INotifyPropertyChanged
    {
        private readonly HelpInformationDescriptor _descriptor;

        protected HelpInformationDescriptorEditorViewModel(IPropertyModel propertyModel)
        {
            PropertyModel = propertyModel;
            _descriptor = Descriptors.FirstOrDefault();
        }

        protected HelpInformationDescriptorEditorViewModel(HelpInformationDescriptor descriptor)
        {
            _descriptor = descriptor;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property edited; null when one descriptor is edited directly.
        /// </summary>
        public IPropertyModel PropertyModel { get; }

        public abstract bool ShowUseSidDescription { get; }

        public abstract bool UseSidDescription { get; set; }

        /// <summary>
        /// The help text; with several controls, the text they share (null when they differ).
        /// </summary>
        public LocalizedString Description
        {
            get
            {
                var descriptions = Descriptors.Select(descriptor => descriptor.Description).Distinct().ToList();
                return descriptions.Count == 1 ? descriptions[0] : null;
            }
            set
            {
                foreach (var descriptor in Descriptors)
                {
                    descriptor.Description = value;
                }
                SignalPropertyChanged(nameof(Description));
            }
        }

        public string HelpLink
        {
            get
            {
                var links = Descriptors.Select(descriptor => descriptor.HelpLink).Distinct().ToList();
                return links.Count == 1 ? links[0] : null;
            }
            set
            {
                foreach (var descriptor in Descriptors)
                {
                    descriptor.HelpLink = value;
                }
                SignalPropertyChanged(nameof(HelpLink));
            }
        }

        private IEnumerable<HelpInformationDescriptor> Descriptors
        {
            get
            {
                if (PropertyModel == null)
                {
                    return new[] { _descriptor };
                }
                return (PropertyModel is MergedPropertyModel merged ? merged.Values : new[] { PropertyModel.Value })
                    .OfType<HelpInformationDescriptor>();
            }
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
