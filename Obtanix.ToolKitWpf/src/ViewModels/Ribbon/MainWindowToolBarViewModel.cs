using System;
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKitWpf.ViewModels.Ribbon
{
    /// <summary>
    /// View model used to manage the ribbon.
    /// </summary>
    public class MainWindowToolBarViewModel : INotifyPropertyChanged
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        private DesignModeViewModel _designModeVM;
 
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serviceProvider">Service Provider used to find various services.</param>
        /// <param name="userInteraction">The user interaction object used to create informational messages.</param>
        /// <param name="connectionViewModel">The view model that controls connections.</param>
        /// <param name="pagesViewModel">The view model that manages the SID pages.</param>
        /// <param name="pageHistoryViewModel">The view model that manages the history panel.</param>
        public MainWindowToolBarViewModel(IServiceProvider serviceProvider, IUserInteraction userInteraction,
            IConnectionViewModel connectionViewModel, PageHistoryViewModel pageHistoryViewModel, PagesViewModel pagesViewModel)
        {

            // All exposed properties are set once here and never change afterwards.
            _serviceProvider = serviceProvider;
            _userInteraction = userInteraction;
            PagesViewModel = pagesViewModel;
            ConnectionViewModel = connectionViewModel;
            PageHistoryViewModel = pageHistoryViewModel;
        }

        public IConnectionViewModel ConnectionViewModel { get; }

        public PageHistoryViewModel PageHistoryViewModel { get; }

        public PagesViewModel PagesViewModel { get; }

        /// <summary>
        /// Created on first access. This is a separate instance from the ribbon's, but both read
        /// the same application state service.
        /// </summary>
        public DesignModeViewModel DesignModeViewModel
        {
            get
            {
                if (_designModeVM == null)
                {
                    _designModeVM = new DesignModeViewModel(_userInteraction, _serviceProvider);
                }
                return _designModeVM;
            }
        }
    }
}
