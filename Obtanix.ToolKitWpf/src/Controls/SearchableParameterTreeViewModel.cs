using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Acts as its own drag source, and a drag carries this view model as its data.
    /// </summary>
    public class SearchableParameterTreeViewModel : IDragSource, INotifyPropertyChanged, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Milliseconds, used as the Timer interval. A search runs 1500 ms after the last change to
        /// SearchCriteria.
        /// </summary>
        private const int SearchTimeout = 1500;

        private string _searchCriteria;
        // The previous search criteria.  This is used to determine if the clear text button should be available
        private string _previousSearchCriteria;
        /// <summary>
        /// Elapsed on this timer fires on a thread-pool thread, which is why the search is
        /// dispatched to the UI thread.
        /// </summary>
        private Timer _searchTimer;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs an instance of the View Model class.
        /// </summary>
        public SearchableParameterTreeViewModel()
        {
            ParameterTree = new ParameterDescriptorTree();
            ParameterTree.SelectedItemChanged += NotifySelectedItemChanged;
            InitializeSearchTimer();
        }

        /// <summary>
        /// Constructs an instance of the View Model class
        /// with the given list of parameter descriptors.
        /// </summary>
        public SearchableParameterTreeViewModel( IEnumerable<IParameterDescriptor> parameterDescriptors )
        {
            ParameterTree = new ParameterDescriptorTree( parameterDescriptors );
            ParameterTree.SelectedItemChanged += NotifySelectedItemChanged;
            InitializeSearchTimer();
        }

        /// <summary>
        /// Only this constructor sets ParametersDataTemplateSelector. The other constructors leave
        /// it null.
        /// </summary>
        public SearchableParameterTreeViewModel( IEnumerable<IParameterDescriptor> parameterDescriptors,
            IParameterTreeNodeFactory folderLeafFactory,
            Func<IParameterDescriptor, IParameterTreeNodeFactory> createLeafFactory,
            DataTemplateSelector dataTemplateSelector )
        {
            ParametersDataTemplateSelector = dataTemplateSelector;
            ParameterTree = new ParameterDescriptorTree( parameterDescriptors, folderLeafFactory, createLeafFactory );
            ParameterTree.SelectedItemChanged += NotifySelectedItemChanged;
            InitializeSearchTimer();
        }

        /// <summary>
        /// Afterwards ParameterTree and the timer are null. Search and CanExpandAll return early,
        /// but setting SearchCriteria or reading the selection would throw.
        /// </summary>
        public void Dispose()
        {
            if(ParameterTree != null)
            {
                ParameterTree.SelectedItemChanged -= NotifySelectedItemChanged;
            }

            ParameterTree = null;

            _searchTimer.Elapsed -= SearchTimerElapsed;
            _searchTimer = null;
        }
        #endregion

        #region Events

        public event Action SelectedItemChanged;
        public event Action ParametersChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// The tree of parameters that the user can select from.
        /// </summary>
        public ParameterDescriptorTree ParameterTree
        {
            get;
            private set;
        }

        /// <summary>
        /// The data template selector to use for populating the parameters.
        /// </summary>
        public DataTemplateSelector ParametersDataTemplateSelector
        {
            get;
        }

        /// <summary>
        /// Gets the number of items currently selected in the tree.
        /// </summary>
        public int SelectedItemsCount => ParameterTree.SelectedItems != null ? ParameterTree.SelectedItems.Count() : 0;

        /// <summary>
        /// The item that is currently selected in the tree view.  Selected items can also
        /// be folders of parameters.
        /// </summary>
        public TreeNode SelectedItem => ParameterTree.SelectedItem;

        /// <summary>
        /// Gets the currently selected parameter.
        /// </summary>
        public IParameterDescriptor SelectedParameterDescriptor => ( SelectedItem as ParameterDescriptorTreeNode )?.ParameterDescriptor;

        /// <summary>
        /// Gets a list of selected parameter descriptors, including those in selected folders.
        /// </summary>
        public List<IParameterDescriptor> SelectedParameterDescriptors
        {
            get
            {
                // If there are no selected items then there are no selected descriptors
                var selectedParameterDescriptors = new List<IParameterDescriptor>();

                // An empty list is returned instead of null when nothing is selected.
                if ( ParameterTree.SelectedItems == null )
                {
                    return selectedParameterDescriptors;
                }

                // A parameter that is selected itself and also lies in a selected folder is added
                // twice, so the list can contain duplicates.
                foreach ( var selectedItem in ParameterTree.SelectedItems )
                {
                    // If the selected item is a parameter then add it to list
                    if ( selectedItem is ParameterDescriptorTreeNode pdtn )
                    {
                        selectedParameterDescriptors.Add( pdtn.ParameterDescriptor );
                    }
                    else if ( selectedItem is FolderTreeNode tn )
                    {
                        // Recursively go through nodes to find parameters
                        GetSubNodeParameterDescriptors( tn, selectedParameterDescriptors );
                    }
                }

                return selectedParameterDescriptors;
            }
        }

        /// <summary>
        /// Gets a list of all parameter descriptors.
        /// </summary>
        public IEnumerable<IParameterDescriptor> AllParameterDescriptors
        {
            get
            {
                var allParameterDescriptors = new List<IParameterDescriptor>();

                // Folders are expanded recursively, and nodes that are neither parameters nor
                // folders are skipped.
                foreach ( var node in ParameterTree )
                {
                    // If the node is a parameter then add it to list
                    if ( node is ParameterDescriptorTreeNode pdtn )
                    {
                        allParameterDescriptors.Add( pdtn.ParameterDescriptor );
                    }
                    else if ( node is FolderTreeNode tn )
                    {
                        // Recursively go through nodes to find parameters
                        GetSubNodeParameterDescriptors( tn, allParameterDescriptors );
                    }
                }

                return allParameterDescriptors;
            }
        }

        /// <summary>
        /// Gets or sets the search criteria.  This is a dot (.) delimited text that will
        /// filter the parameters to show in the tree view.
        /// </summary>
        public string SearchCriteria
        {
            get => _searchCriteria;
            set
            {
                // Stop then Start restarts the interval on every assignment, including assigning
                // the same text. Typing "a", "ab", "abc" less than 1500 ms apart gives one search,
                // 1500 ms after "abc".
                _searchTimer.Stop();

                _searchCriteria = value;
                SignalPropertyChanged( nameof( SearchCriteria ) );
                // This depends on both texts, so it is re-evaluated here. After any edit it stays
                // false until Search has run on the new text.
                SignalPropertyChanged( nameof( CanClearSearchCriteria ) );
                
                _searchTimer.Start();
            }
        }

        public bool CanClearSearchCriteria
        {
            get
            {
                // True only when the non-empty current text is the one last searched, that is,
                // while the tree shows exactly this filter.
                return !string.IsNullOrEmpty( SearchCriteria ) && SearchCriteria == _previousSearchCriteria;
            }
        }

        #endregion

        #region Public and Protected Methods

        /// <summary>
        /// Sets the currently selected item based on the given parameter descriptor.
        /// </summary>
        /// <param name="parameterDescriptor">Modified parameter descriptor.</param>
        public void SetSelectedItem( ParameterDescriptor parameterDescriptor )
        {
            ParameterTree.SetSelectedItem( parameterDescriptor );
            SignalPropertyChanged( nameof( SelectedItem ) );
        }

        /// <summary>
        /// Adds the given parameters to the tree.
        /// </summary>
        /// <param name="parameterDescriptors">List of Parameter Descriptor items.</param>
        public void AddParameters( IEnumerable<IParameterDescriptor> parameterDescriptors )
        {
            ParameterTree.AddParameters( parameterDescriptors );
            ParametersChanged?.Invoke();
        }

        /// <summary>
        /// Removes the given parameter from the tree.
        /// </summary>
        /// <param name="parameterDescriptors">List of Parameter Descriptor items.</param>
        public void RemoveParameters( IEnumerable<IParameterDescriptor> parameterDescriptors )
        {
            ParameterTree.RemoveParameters( parameterDescriptors );
            ParametersChanged?.Invoke();
        }

        /// <summary>
        /// Filters the tree based ont the searchCriteria.
        /// </summary>
        public void Search()
        {
            // Guards a dispatched search that arrives after Dispose.
            if ( ParameterTree == null )
            {
                return;
            }

            // If the search criteria is not empty, then do a search
            if ( !string.IsNullOrEmpty( SearchCriteria ) )
            {
                // Split the string based on the delimiter
                string[] criteria = Regex.Split( SearchCriteria, @"(?<!\.)\.(?!\.)" );
                // Only a lone dot splits. "Motor.Speed" gives {"Motor", "Speed"}, "a..b" stays the
                // single term "a..b", and "x." gives {"x", ""} because empty terms are kept.
                ParameterTree.FilterUsingCriteria( criteria );
            }
            else
            {
                // Remove the filter
                ParameterTree.RemoveFilter();
            }
            // For this pass the search criteria is now the previous (used when the user clears the search criteria)
            _previousSearchCriteria = SearchCriteria;
            SignalPropertyChanged( nameof( CanClearSearchCriteria ) );
        }

        /// <summary>
        /// Clears the search criteria and removes any filter the might have been applied.
        /// </summary>
        public void ClearSearchCriteria()
        {
            // Setting the property restarts the timer, so Search still runs about 1500 ms later
            // with empty text. The direct RemoveFilter makes the clear show at once.
            SearchCriteria = string.Empty;
            ParameterTree.RemoveFilter();
            _previousSearchCriteria = string.Empty;
        }
        public void CollapseAll()
        {
            ParameterTree.CollapseAll();
        }

        public bool CanExpandAll()
        {
            if ( ParameterTree == null )
            {
                return false;
            }

            return ParameterTree.CanExpandAll();
        }

        public void ExpandAll()
        {
            ParameterTree.ExpandAll();
        }
        #endregion

        #region Private Methods

        private void SignalPropertyChanged( string propertyName )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }

        /// <summary>
        /// Notifies anyone caring that the selected item has changed.
        /// </summary>
        protected virtual void NotifySelectedItemChanged()
        {
            SelectedItemChanged?.Invoke();
            // WPF re-queries CanExecute on its own only after input, so selection-dependent
            // commands are refreshed here.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Initializes the timer that is used to defer the search until the user stops typing.
        /// </summary>
        private void InitializeSearchTimer()
        {
            _searchTimer = new Timer();
            _searchTimer.Interval = SearchTimeout;
            _searchTimer.Elapsed += SearchTimerElapsed;
            // One Elapsed per Start, so a pause in typing triggers exactly one search.
            _searchTimer.AutoReset = false;
        }

        /// <summary>
        /// Called when the timer elapses and calls the search method on the main thread.
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="e">Event arguments.</param>
        private void SearchTimerElapsed( object sender, ElapsedEventArgs e )
        {
            _searchTimer.Stop();

            // Search changes the tree and raises PropertyChanged for bound properties, so it runs
            // on the application dispatcher. Application.Current must exist.
            Application.Current.Dispatcher.BeginInvoke( new Action( () => { Search(); } ) );
        }

        /// <summary>
        /// Appends to the caller's list instead of returning one, so results from several folders
        /// collect in a single list in visiting order.
        /// </summary>
        private void GetSubNodeParameterDescriptors( FolderTreeNode folderNode,
            List<IParameterDescriptor> parameterDescriptors )
        {
            foreach ( var node in folderNode.Nodes )
            {
                // If the selected item is a parameter then add it to list
                if ( node is ParameterDescriptorTreeNode nodeParameterDescriptorTreeNode )
                {
                    parameterDescriptors.Add( nodeParameterDescriptorTreeNode.ParameterDescriptor );
                }
                else if ( node is FolderTreeNode nodeFolderTreeNode )
                {
                    // Recursively go through nodes to find parameters
                    GetSubNodeParameterDescriptors( nodeFolderTreeNode, parameterDescriptors );
                }
            }
        }

        #endregion

        #region IDragSource methods

        public virtual void StartDrag( IDragInfo dragInfo )
        {
            // Copy: the source tree keeps its parameters, and the completion callbacks below do
            // nothing.
            dragInfo.Effects = DragDropEffects.Copy;
            // The target receives this view model, not a snapshot of the selection, and reads the
            // selection when it handles the drop.
            dragInfo.Data = this;
        }

        /// <summary>
        /// Every drag may start, even with nothing selected.
        /// </summary>
        public bool CanStartDrag( IDragInfo dragInfo )
        {
            return true;
        }

        public void Dropped( IDropInfo dropInfo )
        {
        }

        public void DragDropOperationFinished( DragDropEffects operationResult, IDragInfo dragInfo )
        {
        }

        public void DragCancelled()
        {
        }

        /// <summary>
        /// Returning false reports the exception as not handled by this source.
        /// </summary>
        public bool TryCatchOccurredException( Exception exception )
        {
            return false;
        }

        #endregion
    }
}
