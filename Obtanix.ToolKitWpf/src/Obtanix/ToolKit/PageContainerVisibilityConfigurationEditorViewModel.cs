/*
 * Dialog view model that links a page container's visibility to a boolean or enumerated-integer
 * parameter of a tool device. The constructor finds the page container and its enclosing BaseView
 * in a copy of the selection stack. It then either loads that view's existing configuration or
 * selects the first device. Choosing a device rebuilds the searchable parameter tree, and choosing
 * a parameter in that tree builds a new PageContainerVisibilityMap whose keys become the
 * PageVisibilityValues rows, each editing the shared map in place. PagesVisibilityConfiguration
 * assembles the result when the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKit
{
    public class PageContainerVisibilityConfigurationEditorViewModel : INotifyPropertyChanged
    {
        #region PRIVATE FIELDS

        private readonly IServiceProvider _serviceProvider;
        private readonly IPageContainer _pageContainer;

        private PageContainerVisibilityMap _pageContainerVisibilityMap;
        private ToolDeviceToSidSpecificationsMap _selectedDevice;
        private SearchableParameterTreeViewModel _searchableParameterTreeViewModel;
        private Priority _updatePriority = Priority.LOW_Prio;

        #endregion PRIVATE FIELDS

        public PageContainerVisibilityConfigurationEditorViewModel(Stack<IToolGraphNode> selectionStack, IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            // The Stack constructor pushes items in the order the source enumerates them, top
            // first, so this copy is reversed and the first Pop returns the caller's bottom
            // element, taken as the page container.
            Stack<IToolGraphNode> workingStack = new Stack<IToolGraphNode>(selectionStack);
            _pageContainer = workingStack.Pop() as IPageContainer;

            // Discards nodes until a BaseView is on top; Peek throws InvalidOperationException if
            // the stack empties without one.
            while(!(workingStack.Peek() is BaseView))
            {
                workingStack.Pop();
            }

            var toolView = workingStack.Pop() as BaseView;

            PageVisibilityValues = new System.Collections.ObjectModel.ObservableCollection<PageContainerVisibilityValueViewModel>();

            // A null result means the view has no configuration for this container yet, so the
            // first device is selected instead.
            var pageContainersVisibilityConfiguration = toolView.GetPageContainersVisibilityConfiguration(_pageContainer);

            if(pageContainersVisibilityConfiguration != null)
            {
                ReplacingExistingMap = true;
                _pageContainerVisibilityMap = pageContainersVisibilityConfiguration.GetPageConatinerVisibilityMapCopy(_pageContainer.Guid);
                // Assigned to the field rather than the property so the setter does not build a
                // tree and subscribe before the stored parameter is selected.
                _selectedDevice = DeviceNames[pageContainersVisibilityConfiguration.ToolParameterName.DeviceName];
                // The stored parameter is selected before SetParameterDescriptor is subscribed, so
                // restoring the selection cannot replace the loaded map with a fresh empty one.
                this.PopulateParamaterTree();
                this.SearchableParameterTreeViewModel.SetSelectedItem(pageContainersVisibilityConfiguration.ParameterDescriptor);
                this.SearchableParameterTreeViewModel.SelectedItemChanged += this.SetParameterDescriptor;

                BuildPageVisibilityValues();
                UpdateContinuously = pageContainersVisibilityConfiguration.UpdateContinuously;
                UpdatePriority = pageContainersVisibilityConfiguration.UpdatePriority;

                // Raised by hand because no tree event reached this view model while loading.
                SignalPropertyChanged("ParameterAvailable");
            }
            else
            {
                // Going through the setter builds the tree and subscribes the handler; the map and
                // the rows stay empty until a parameter is picked.
                SelectedDevice = this.DeviceNames[0];
            }
        }

        #region PUBLIC PROPERTIES

        public PageContainersVisibilityConfiguration PagesVisibilityConfiguration
        {
            get
            {
                // With no parameter there is nothing to configure, so the editor receives null.
                if(SelectedParameterDescriptor == null)
                {
                    return null;
                }

                var configuration = new PageContainersVisibilityConfiguration((ParameterDescriptor)SelectedParameterDescriptor, new ToolParameterName(SelectedDevice.Name, SelectedParameterDescriptor.Name), _pageContainer);

                // Copies each visibility value edited in the dialog into the new configuration's
                // entry for this container's Guid.
                foreach(var key in _pageContainerVisibilityMap.ValueMap.Keys)
                {
                    configuration.PageContainerVisibilityMappings[_pageContainer.Guid].ValueMap[key] = _pageContainerVisibilityMap.ValueMap[key];
                }

                configuration.UpdateContinuously = UpdateContinuously;
                configuration.UpdatePriority = UpdatePriority;

                return configuration;
            }
        }

        public ToolDeviceToSidSpecificationsMaps DeviceNames
        {
            get
            {
                // Looked up through the service provider on every access.
                return ((IToolDeviceToSidSpecificationsMapsProvider)_serviceProvider.GetService(typeof(IToolDeviceToSidSpecificationsMapsProvider))).ToolDeviceToSidSpecificationsMaps;
            }
        }

        public ToolDeviceToSidSpecificationsMap SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                // Each device change discards the old tree, unsubscribing its handler, and builds
                // a new tree with a fresh subscription; no PropertyChanged is raised for
                // SelectedDevice itself.
                _selectedDevice = value;
                this.PopulateParamaterTree();
                this.SearchableParameterTreeViewModel.SelectedItemChanged += this.SetParameterDescriptor;
            }
        }

        public bool UpdateContinuously{ get; set; }

        public Priority UpdatePriority
        {
            get
            {
                return _updatePriority;
            }
            set
            {
                _updatePriority = value;
            }
        }

        public IEnumerable<Priority> UpdatePriorities
        {
            get
            {
                // Only LOW_Prio and HIGH_Prio are offered, in the order Enum.GetValues returns
                // them.
                return Enum.GetValues(typeof(Priority)).OfType<Priority>().Where(x => x == Priority.LOW_Prio || x == Priority.HIGH_Prio);
            }
        }

        public SearchableParameterTreeViewModel SearchableParameterTreeViewModel
        {
            get
            {
                return _searchableParameterTreeViewModel;
            }
            private set
            {
                _searchableParameterTreeViewModel = value;
                this.SignalPropertyChanged("SearchableParameterTreeViewModel");
            }
        }

        public IParameterDescriptor SelectedParameterDescriptor
        {
            get
            {
                // Null while no tree exists, for example after DeleteConfiguration.
                return this.SearchableParameterTreeViewModel != null ? this.SearchableParameterTreeViewModel.SelectedParameterDescriptor : null;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<PageContainerVisibilityValueViewModel> PageVisibilityValues { get; private set; }

        public bool ParameterAvailable
        {
            get
            {
                return this.SelectedParameterDescriptor != null;
            }
        }

        public bool ReplacingExistingMap{get; private set;}

        #endregion PUBLIC PROPERTIES

        #region PUBLIC FUNCTIONS

        public bool DeleteConfiguration()
        {
            // Clearing the tree makes SelectedParameterDescriptor, and with it
            // PagesVisibilityConfiguration, null, so confirming the dialog afterwards stores null.
            // Always returns true.
            this.SearchableParameterTreeViewModel = null;
            return true;
        }
        #endregion PUBLIC FUNCTIONS

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged

        #region PRIVATE FUNCTIONS

        private void PopulateParamaterTree()
        {
            if(this.SearchableParameterTreeViewModel != null)
            {
                // Unsubscribing before the old tree is dropped keeps its later selection changes
                // from reaching this view model; callers subscribe to the new tree themselves.
                this.SearchableParameterTreeViewModel.SelectedItemChanged -= this.SetParameterDescriptor;
                this.SearchableParameterTreeViewModel = null;
            }

            // Offers only the selected device's parameters that have a BooleanDescriptor or an
            // EnumeratedIntegerDescriptor.
            this.SearchableParameterTreeViewModel = new SearchableParameterTreeViewModel(CompatibleParameterDescriptorsProvider
                                                                                            .GetCompatibleParameterDescriptors(this.SelectedDevice, typeof(BooleanDescriptor), typeof(EnumeratedIntegerDescriptor)));
        }

        /// <summary>
        /// Runs on every tree selection change. A non-null selection gets a new map built from its
        /// descriptor, which discards earlier visibility edits; a null selection only empties the
        /// rows.
        /// </summary>
        private void SetParameterDescriptor()
        {
            if(SelectedDevice == null || this.SelectedParameterDescriptor == null)
            {
                PageVisibilityValues.Clear();
            }
            else if(this.SelectedParameterDescriptor != null)
            {
                PageVisibilityValues.Clear();

                _pageContainerVisibilityMap = new PageContainerVisibilityMap(this.SelectedParameterDescriptor as ParameterDescriptor);
                BuildPageVisibilityValues();
            }

            SignalPropertyChanged("ParameterAvailable");
        }

        private void BuildPageVisibilityValues()
        {
            PageVisibilityValues.Clear();
            foreach (var key in _pageContainerVisibilityMap.ValueMap.Keys)
            {
                // Each row holds a reference to the map and not a copy of its value, so toggling a
                // row writes straight into _pageContainerVisibilityMap.
                PageVisibilityValues.Add(new PageContainerVisibilityValueViewModel(_pageContainerVisibilityMap, key));
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion PRIVATE FUNCTIONS

        /// <summary>
        /// Row for one parameter value: Value is the map key shown to the user, and IsVisible reads
        /// and writes that key's flag in the shared map.
        /// </summary>
        public class PageContainerVisibilityValueViewModel
        {
            private readonly PageContainerVisibilityMap _pageContainerVisibilityMap;
            private readonly string _key;

            public PageContainerVisibilityValueViewModel(PageContainerVisibilityMap pageContainerVisibilityMap, string key)
            {
                _pageContainerVisibilityMap = pageContainerVisibilityMap;
                _key = key;
            }

            public string Value
            {
                get
                {
                    return _key;
                }
            }

            public bool IsVisible
            {
                get
                {
                    return _pageContainerVisibilityMap.ValueMap[_key];
                }
                set
                {
                   _pageContainerVisibilityMap.ValueMap[_key] = value;
                }
            }
        }
    }
}
