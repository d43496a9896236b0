using System;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ViewModels.Ribbon
{
    /// <summary>
    /// View model that controls the application design mode.
    /// </summary>
    public class DesignModeViewModel : LicenseViewModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="userInteraction">The user interaction object.</param>
        /// <param name="serviceProvider">Service Provider used to find various services.</param>
        public DesignModeViewModel(IUserInteraction userInteraction, IServiceProvider serviceProvider) :
            base(serviceProvider)
        {
            // Opening a new document and opening an existing one both refresh ToolOpen and
            // CanDesign.
            ToolDocumentProvider.NewToolDocumentOpened += ToolDocumentOpened;
            ToolDocumentProvider.ToolDocumentOpened += ToolDocumentOpened;
            ToolDocumentProvider.ToolDocumentClosed += ToolDocumentClosed;
            ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;
        }

        /// <summary>
        /// Indicates design mode is active.
        /// </summary>
        /// <value>If <c>True</c>, design mode is active.</value>
        /// <remarks>When <c>True</c>, the SID Designer ribbon will be visible and other edits to the Device setting are disabled.
        /// When <c>False</c>, the main ribbon will be visible and editing the SID designer is disabled.</remarks>
        public bool Designing
        {
            get
            {
                return ApplicationStateService.Designing;
            }
            set
            {
                // The value lives in the application state service, not here, so every view model
                // reading that service sees it.
                ApplicationStateService.Designing = value;
                // The service's own change notification re-raises this as well, so listeners may
                // get it twice.
                SignalPropertyChanged(nameof(Designing));
            }
        }

        /// <summary>
        /// Whether or not design mode is usable.
        /// </summary>
        public bool CanDesign => ToolOpen && !ToolDocumentProvider.ToolDocument.IsQuickTool && !(SidDocumentProvider is SealedToolDocument);

        /// <summary>
        /// Whether or not a tool is open.
        /// </summary>
        public bool ToolOpen => (ToolDocumentProvider.ToolDocument != null);

        private void ToolDocumentClosed(ToolDocument toolDocument)
        {
            // CanDesign requires an open tool, so it changes whenever ToolOpen does.
            SignalPropertyChanged(nameof(ToolOpen));
            SignalPropertyChanged(nameof(CanDesign));
        }

        private void ToolDocumentOpened()
        {
            SignalPropertyChanged(nameof(ToolOpen));
            SignalPropertyChanged(nameof(CanDesign));
        }

        private void ApplicationStateServicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Designing is forwarded; other state service changes are ignored here.
            if (e.PropertyName.Equals("Designing"))
            {
                SignalPropertyChanged(nameof(Designing));
            }
        }
    }
}
