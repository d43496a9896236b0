using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// View model to manage the side tab items.
    /// </summary>
    public class SideTabViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept for the parameter tree, which is rebuilt on every connect, disconnect and clear and
        /// needs it each time.
        /// </summary>
        private readonly IUserInteraction _userInteraction;
        private bool _showTabs;
        private SideTab _activeTab;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<IDictionary<DataAccess.ToolParameterName, Sid.IParameterDescriptor>> AddParametersRequested;

        /// <summary>
        /// Width of the tabs on the left.
        /// </summary>
        public double TabWidth { get; } = 30;

        /// <summary>
        /// Construcor.
        /// </summary>
        /// <param name="pagesViewModel">Pages view model.</param>
        /// <param name="serviceProvider"> The service provider.</param>
        /// <param name="userInteraction">User interaction object used to create informational messages.</param>
        public SideTabViewModel(PagesViewModel pagesViewModel, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
            PageHistoryViewModel = new WpfPageHistoryViewModel(serviceProvider, pagesViewModel);
            PageHistoryViewModel.HideAllHistoryRequested += CloseSideTabRequested;
            PageHistoryViewModel.ShowAllHistoryRequested += ShowAllHistory;
            // Start with an empty tree, with no device and no provider, so ParameterTreeViewModel
            // is never null before the first connection.
            CreateParameterTreeViewModel(null, new List<Sid.IParameterDescriptor>(), null);
            SidePanelPagesViewModel = new SidePanelPagesViewModel(pagesViewModel);
            SidePanelPagesViewModel.ClosePagesRequested += CloseSideTabRequested;
            PropertiesViewModel = new SidePanelPropertiesViewModel(pagesViewModel, serviceProvider);
            PropertiesViewModel.ClosePropertiesRequested += CloseSideTabRequested;
        }

        /// <summary>
        /// Dispose of resources used when this instance is no longer usuable.
        /// </summary>
        public void Dispose()
        {
            PageHistoryViewModel?.Dispose();
            ParameterTreeViewModel?.Dispose();
            if(null!= ParameterTreeViewModel)
            {
                ParameterTreeViewModel.CloseParametersRequested -= CloseSideTabRequested;
                ParameterTreeViewModel.AddParametersRequested -= AddParametersRequested;
                ParameterTreeViewModel.Dispose();
                ParameterTreeViewModel = null;
            }
            SidePanelPagesViewModel.ClosePagesRequested -= CloseSideTabRequested;
            PropertiesViewModel.ClosePropertiesRequested -= CloseSideTabRequested;
            PropertiesViewModel.Dispose();
        }

        /// <summary>
        /// View Model to control the page history pane.
        /// </summary>
        public WpfPageHistoryViewModel PageHistoryViewModel { get; }

        /// <summary>
        /// View model that manages the parameter list.
        /// </summary>
        public SidePanelParameterTreeViewModel ParameterTreeViewModel { get; private set; }

        /// <summary>
        /// View model to control the pages tab on the left.
        /// </summary>
        public SidePanelPagesViewModel SidePanelPagesViewModel { get; private set; }

        /// <summary>
        /// View model to control the side panel properties tab.
        /// </summary>
        public SidePanelPropertiesViewModel PropertiesViewModel { get; private set; }

        /// <summary>
        /// Flag that determines if the tab panel is showing.
        /// </summary>
        public bool ShowTabs
        {
            get
            {
                return _showTabs;
            }
            set
            {
                _showTabs = value;
                // PanelWidth includes the tab strip only while tabs show, so it must be
                // re-signalled with ShowTabs.
                SignalPropertyChanged(nameof(ShowTabs));
                SignalPropertyChanged(nameof(PanelWidth));
            }
        }

        /// <summary>
        /// Enum describing the tab currently active.
        /// </summary>
        public SideTab ActiveTab
        {
            get
            {
                return _activeTab;
            }
            set
            {
                _activeTab = value;
                // Keeps the history pane's showing flag in step with the tab. HistoryPanelWidth
                // reads 0 unless this flag is set, so it must be set before PanelWidth is
                // signalled.
                PageHistoryViewModel.AllHistoryShowing = (_activeTab == SideTab.PageHistory);
                SignalPropertyChanged(nameof(ActiveTab));
                SignalPropertyChanged(nameof(PanelWidth));
            }
        }

        /// <summary>
        /// The current width of the panel.
        /// </summary>
        public double PanelWidth
        {
            get
            {
                // Example: with tabs showing (30) and a stored pages width of 250 above its
                // minimum, the result is 30 + 250 = 280.
                double width = ShowTabs ? TabWidth : 0;
                if (ActiveTab == SideTab.PageHistory)
                {
                    width += PageHistoryViewModel.HistoryPanelWidth;
                }
                else if(ActiveTab == SideTab.Parameters)
                {
                    // Stored widths are raised to their minimum only when read, so a stored width
                    // of zero still gives a usable panel.
                    width += Math.Max(WpfApplicationProperties.SidePanelParameterTreeViewPanelMinimumWidth, WpfApplicationProperties.Singleton.SidePanelParameterTreeViewPanelWidth);
                }
                else if(ActiveTab == SideTab.Pages)
                {
                    width += Math.Max(WpfApplicationProperties.SidePanelPagesViewPanelMinimumWidth, WpfApplicationProperties.Singleton.SidePanelPagesViewPanelWidth);
                }
                else if(ActiveTab == SideTab.Properties)
                {
                    width += Math.Max(WpfApplicationProperties.SidePanelPropertiesViewPanelMinimumWidth, WpfApplicationProperties.Singleton.SidePanelPropertiesViewPanelWidth);
                }
                // With SideTab.None, only the tab strip width is returned, or 0 when tabs are
                // hidden.
                return width;
            }
            set
            {
                // The value is the total width, including the tab strip. Example: 280 with tabs
                // showing stores 250, and 20 stores 0 because of the clamp. No minimum is applied
                // on write.
                var panelWidth = ShowTabs ? Math.Max(value - TabWidth, 0) : value;
                if (ActiveTab == SideTab.PageHistory)
                {
                    PageHistoryViewModel.HistoryPanelWidth = panelWidth;
                }
                else if (ActiveTab == SideTab.Parameters)
                {
                    WpfApplicationProperties.Singleton.SidePanelParameterTreeViewPanelWidth = panelWidth;
                }
                else if (ActiveTab == SideTab.Pages)
                {
                    WpfApplicationProperties.Singleton.SidePanelPagesViewPanelWidth = panelWidth;
                }
                else if (ActiveTab == SideTab.Properties)
                {
                    WpfApplicationProperties.Singleton.SidePanelPropertiesViewPanelWidth = panelWidth;
                }

                // Raised even when no tab is active and nothing was stored.
                SignalPropertyChanged(nameof(PanelWidth));
            }
        }

        /// <summary>
        /// Method to handle when the network is disconnected.
        /// </summary>
        public void NetworkDisconnected()
        {
            PropertiesViewModel.NetworkDisconnected();
            // The tree is replaced with an empty one rather than emptied in place, so bindings see
            // a new instance.
            CreateParameterTreeViewModel(null, new Sid.IParameterDescriptor[0], null);
        }

        /// <summary>
        /// Method to handle when a new parameter descriptor list is provided. This occurs on connection.
        /// </summary>
        /// <param name="deviceName">Device name of the target hardware.</param>
        /// <param name="parameterDescriptors">New list of parameter descriptors on the target hardware.</param>
        /// <param name="descriptorProvider">A provider of parameter descriptors.</param>
        public void SetParameterDescriptors(DataAccess.DeviceName deviceName, IEnumerable<Sid.IParameterDescriptor> parameterDescriptors, DataAccess.IDescriptorProvider descriptorProvider)
        {
            CreateParameterTreeViewModel(deviceName, parameterDescriptors, descriptorProvider);
        }

        private void CreateParameterTreeViewModel(DataAccess.DeviceName deviceName, IEnumerable<Sid.IParameterDescriptor> parameterDescriptors, DataAccess.IDescriptorProvider descriptorProvider)
        {
            // Unhook and dispose the old tree first, so its close and add requests no longer reach
            // this instance.
            if(null != ParameterTreeViewModel)
            {
                ParameterTreeViewModel.CloseParametersRequested -= CloseSideTabRequested;
                ParameterTreeViewModel.AddParametersRequested -= AddParametersRequested;
                ParameterTreeViewModel.Dispose();
            }
            ParameterTreeViewModel = new SidePanelParameterTreeViewModel(parameterDescriptors, deviceName, descriptorProvider, _userInteraction);
            ParameterTreeViewModel.CloseParametersRequested += CloseSideTabRequested;
            // Add requests go through a forwarding method, because subscribing the event field
            // directly would capture only the handlers attached at this moment. It would also do
            // nothing if none were attached.
            ParameterTreeViewModel.AddParametersRequested += ParameterTreeSelectedParametersChanged;
            // The property now holds a different instance, so bindings to the old tree must
            // refresh.
            SignalPropertyChanged(nameof(ParameterTreeViewModel));
        }

        /// <summary>
        /// Shared by the close requests of every child panel. Clearing the tab collapses the panel
        /// to the tab strip.
        /// </summary>
        private void CloseSideTabRequested()
        {
            ActiveTab = SideTab.None;
        }

        private void ParameterTreeSelectedParametersChanged(IDictionary<DataAccess.ToolParameterName, Sid.IParameterDescriptor> selectedParams)
        {
            AddParametersRequested?.Invoke(selectedParams);
        }

        private void ShowAllHistory()
        {
            // The ActiveTab setter also sets AllHistoryShowing.
            ActiveTab = SideTab.PageHistory;
        }

        /// <summary>
        /// Method to clear the parameter descriptor list.
        /// </summary>
        public void ClearParameters() 
        {
            // Same effect on the tree as a disconnect, but the properties panel is left as it is.
            CreateParameterTreeViewModel(null, new List<Sid.IParameterDescriptor>(), null);

        }

        /// <summary>
        /// All callers pass an explicit name, so CallerMemberName is not relied on here.
        /// </summary>
        private void SignalPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
