/*
 * Keeps the parameter tree and list view models that match the current data log source, building
 * each pair once and caching it by source. Setting DataLogSource starts SetViewModelsAsync, which
 * clears both view models, reuses a cached pair, or shows a wait state, yields briefly and builds
 * a new pair; PropertyChanged tells bound views as each one changes. The add methods read the
 * selection from the view chosen by ShowParametersAsTreeView and hand the descriptors to
 * SelectedParametersChanged. The tree-or-list choice is read from and written back to a shared
 * application setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolOptions;

namespace Obtanix.ToolKitWpf.Controls
{
    public class DataLogParameterSelectorViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with the selected descriptors filtered by OfType&lt;ParameterDescriptor&gt;,
        /// which drops other implementations and null entries.
        /// </summary>
        public event Action<IEnumerable<ParameterDescriptor>> SelectedParametersChanged;

        private DataLogSource _dataLogSource;
        private DataLogParameterTreeViewModel _parameterTreeViewModel;
        private SearchableParameterListViewModel _parameterListViewModel;
        private bool _showParametersAsTreeView;
        /// <summary>
        /// Cache of built view model pairs per source, kept until Dispose, so switching back to an
        /// earlier source reuses the same objects with whatever state they hold.
        /// </summary>
        private readonly IDictionary<DataLogSource, ViewModelPair> _viewModelMap = new Dictionary<DataLogSource, ViewModelPair>();

        public DataLogParameterSelectorViewModel()
        {
            _showParametersAsTreeView = WpfApplicationProperties.Singleton.DataLogPropertiesUseTreeViewForPlotSelection;
        }

        /// <summary>
        /// Disposes every cached pair and empties the cache. The current properties are cleared
        /// through their fields, so no PropertyChanged is raised and bound views keep their old
        /// references.
        /// </summary>
        public void Dispose()
        {
            foreach (var viewModel in _viewModelMap.Values)
            {
                viewModel.ParameterListViewModel.Dispose();
                viewModel.ParameterTreeViewModel.Dispose();
            }

            _viewModelMap.Clear();

            _parameterTreeViewModel = null;
            _parameterListViewModel = null;
        }

        public DataLogSource DataLogSource
        {
            get => _dataLogSource;
            set
            {
                _dataLogSource = value;
                // SetViewModelsAsync is async void and returns at its first await, so for an
                // uncached source the DataLogSource notification below fires before the new view
                // models exist; they arrive later through their own notifications.
                SetViewModelsAsync();    
                
                SignalPropertyChanged("DataLogSource");
            }
        }

        public DataLogParameterTreeViewModel ParameterTreeViewModel
        {
            get => _parameterTreeViewModel;
            private set
            {
                _parameterTreeViewModel = value;
                SignalPropertyChanged("ParameterTreeViewModel");
            }
        }

        public SearchableParameterListViewModel ParameterListViewModel
        {
            get => _parameterListViewModel;
            private set
            {
                _parameterListViewModel = value;
                SignalPropertyChanged("ParameterListViewModel");
            }
        }

        public bool ShowParametersAsTreeView
        {
            get => _showParametersAsTreeView;
            set
            {
                _showParametersAsTreeView = value;
                SignalPropertyChanged("ShowParametersAsTreeView");
                // Writing the shared setting makes the next instance start in the same mode.
                WpfApplicationProperties.Singleton.DataLogPropertiesUseTreeViewForPlotSelection = _showParametersAsTreeView;
            }
        }

        public IUserInteraction UserInteraction { get; set; }

        /// <summary>
        /// DataLogSource is read again after the await. If it changes during the delay, this build is
        /// skipped and the call made for the newer source builds and caches it.
        /// </summary>
        private async void SetViewModelsAsync()
        {
            if (DataLogSource == null)
            {
                ParameterTreeViewModel = null;
                ParameterListViewModel = null;
                return;
            }

            if (_viewModelMap.ContainsKey(DataLogSource))
            {
                ParameterListViewModel = _viewModelMap[DataLogSource].ParameterListViewModel;
                ParameterTreeViewModel = _viewModelMap[DataLogSource].ParameterTreeViewModel;
                return;
            }

            var source = DataLogSource;
            // Wait is paired with StopWaiting in the finally block, which also runs on the early
            // return below, so a skipped build still ends the wait state.
            UserInteraction?.Wait();
            
            // delay only to enable the wait cursor to show
            await Task.Delay(50);
            try
            {
                if (DataLogSource != source || _viewModelMap.ContainsKey(source))
                    return;

                var descriptors = new List<ParameterDescriptor>();
                foreach (var paramLog in DataLogSource.ParameterValueLogs)
                {
                    descriptors.Add(paramLog.ParameterDescriptor);
                }

                // The tree gets only the descriptors, while the list gets the logs themselves
                // together with the source.
                ParameterTreeViewModel = new DataLogParameterTreeViewModel(descriptors, DataLogSource);
                ParameterListViewModel = new SearchableParameterListViewModel(DataLogSource.ParameterValueLogs, DataLogSource);
                _viewModelMap.Add(DataLogSource, new ViewModelPair(ParameterTreeViewModel, ParameterListViewModel));
            }
            finally
            {
                UserInteraction?.StopWaiting();
            }
        }

        /// <summary>
        /// Checks the view currently chosen: false when its view model is not built yet (null
        /// source or build still pending) or nothing is selected.
        /// </summary>
        public bool CanAddSelectedParameter()
        {
            if (!ShowParametersAsTreeView)
            {
                var parameterList = ParameterListViewModel;
                if (parameterList == null)
                    return false;

                return parameterList.SelectedParameterDescriptors.Count() > 0;
            }
            else
            {
                var parameterTree = ParameterTreeViewModel;
                if (parameterTree == null)
                    return false;
                return parameterTree.SelectedParameterDescriptors.Count() > 0;
            }
        }

        /// <summary>
        /// Expects the active view model to be non-null; CanAddSelectedParameter performs that
        /// check.
        /// </summary>
        public void AddSelectedParameter()
        {
            if (ShowParametersAsTreeView)
            {
                SelectedParametersChanged?.Invoke(ParameterTreeViewModel.SelectedParameterDescriptors.OfType<ParameterDescriptor>());
            }
            else
            {
                SelectedParametersChanged?.Invoke(ParameterListViewModel.SelectedParameterDescriptors.OfType<ParameterDescriptor>());
            }
        }

        public void AddSelectedTreeItem()     // called by a double click event on a tree item
        {
            // only add if a single item is selected and it is not a folder (double clicks toggle tree node expansion state, which is what is done on folders)
            if (ParameterTreeViewModel.SelectedItemsCount != 1 || ParameterTreeViewModel.ParameterTree.SelectedItems.Any(node => node is FolderTreeNode))
                return;
            
            // Reads the tree view model whatever ShowParametersAsTreeView holds; with one
            // non-folder item selected, the event carries that descriptor if it is a
            // ParameterDescriptor.
            SelectedParametersChanged?.Invoke(ParameterTreeViewModel.SelectedParameterDescriptors.OfType<ParameterDescriptor>());
        }

        #region INotifyPropertyChanged
        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        
        /// <summary>
        /// Immutable holder for one source's tree and list view models, the value stored in the
        /// cache.
        /// </summary>
        private struct ViewModelPair
        {
            public ViewModelPair(DataLogParameterTreeViewModel parameterTreeViewModel, SearchableParameterListViewModel parameterListViewModel)
            {
                ParameterTreeViewModel = parameterTreeViewModel;
                ParameterListViewModel = parameterListViewModel;
            }

            internal DataLogParameterTreeViewModel ParameterTreeViewModel { get; }

            internal SearchableParameterListViewModel ParameterListViewModel { get; }
        }
    }
}
