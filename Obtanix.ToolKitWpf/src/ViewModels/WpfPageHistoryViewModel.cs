using System;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// Sets the Window DataContext. This Model keeps track of what is shown
    /// in the history panel.
    /// </summary>
    public class WpfPageHistoryViewModel : PageHistoryViewModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serviceProvider">Service Provider used to find various services.</param>
        public WpfPageHistoryViewModel(IServiceProvider serviceProvider, PagesViewModel pagesViewModel) : base(serviceProvider, pagesViewModel)
        {
        }

        /// <summary>
        /// Whether or not the panel is showing
        /// </summary>
        public override bool AllHistoryShowing
        {
            get
            {
                return base.AllHistoryShowing;
            }
            set
            {
                base.AllHistoryShowing = value;
                // The width switches between 0 and the stored value with this flag, so width
                // bindings must refresh.
                SignalPropertyChanged(nameof(HistoryPanelWidth));
                
            }
        }

        /// <summary>
        /// Flag to determine if the entire history panel is showing or not.
        /// </summary>
        public double HistoryPanelWidth
        {
            get
            {
                // A hidden pane contributes zero width to the side panel.
                if (!AllHistoryShowing)
                    return 0;

                return Math.Max(WpfApplicationProperties.NavigationHistoryPanelMinimumWidth, WpfApplicationProperties.Singleton.NavigationHistoryPanelWidth); 
            }
            set
            {
                // Writes are ignored while hidden, so collapsing to 0 never overwrites the saved
                // width.
                if(AllHistoryShowing)
                {
                    WpfApplicationProperties.Singleton.NavigationHistoryPanelWidth = value;
                    SignalPropertyChanged(nameof(HistoryPanelWidth));
                }
            }
        }
    }
}
