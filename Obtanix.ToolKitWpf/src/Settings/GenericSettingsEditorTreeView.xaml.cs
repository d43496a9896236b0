/*
 * Code-behind for the settings editor tree that keeps the tree list's column order in step with a
 * columns configuration exposed by its data context. Column order flows both ways: a user drag of
 * a column writes the new order into the configuration, and a change to the configuration's
 * display indexes, or the replacement of the whole configuration, rebuilds the column collection.
 * Subscriptions to the view model and its configuration move whenever the data context changes. It
 * also clears the editing flag on the previously selected leaf and scrolls to nodes when the view
 * model asks it to.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitCore.Settings;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKitWpf.ViewModels;
using ActiproSoftware.Windows.Controls.Grids;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Generic settings editor - configuration UI.  Provides GUI for user input of configuration
    /// setting information.
    /// </summary>
    public partial class GenericSettingsEditorTreeView : UserControl, IDisposable
    {
        /// <summary>
        /// Leaf node selected last, kept so its editing state can be cleared when the selection
        /// moves.
        /// </summary>
        private GenericSettingsEditorLeafNode _selectedItem = null;

        /// <summary>
        /// Configuration object currently subscribed to, held so the handler can be detached when
        /// the view model replaces it.
        /// </summary>
        private INotifyPropertyChanged _columnsConfiguration = null;

        public GenericSettingsEditorTreeView()
        {
            this.InitializeComponent();
            DataContextChanged += new DependencyPropertyChangedEventHandler(this.GenericSettingsEditorTreeView_DataContextChanged);
            _treeListView.ColumnReordered += new EventHandler<TreeListViewColumnEventArgs>(this.UpdateColumnsConfiguration);
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor; removal by a new delegate works
        /// because delegates compare by target and method.
        /// </summary>
        public void Dispose()
        {
            DataContextChanged -= new DependencyPropertyChangedEventHandler(this.GenericSettingsEditorTreeView_DataContextChanged);
            _treeListView.ColumnReordered -= new EventHandler<TreeListViewColumnEventArgs>(this.UpdateColumnsConfiguration);
        }

        /// <summary>
        /// Null when the data context does not implement the interface, which makes both
        /// column-sync methods do nothing.
        /// </summary>
        private ISettingsColumnsConfigurationViewModel ColumnsConfigurationViewModel => this.DataContext as ISettingsColumnsConfigurationViewModel;

        /// <summary>
        /// Data context changed, update model listening.
        /// </summary>
        /// <param name="sender">Notification sender.</param>
        /// <param name="e">Event arguments.</param>
        private void GenericSettingsEditorTreeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handlers leave the old context before joining the new one, so a replaced view model
            // stops driving this control.
            if (e.OldValue is ISettingsColumnsConfigurationViewModel oldDataContext)
            {
                oldDataContext.PropertyChanged -= new PropertyChangedEventHandler(this.ViewModelPropertyChanged);
                oldDataContext.ColumnsConfiguration.PropertyChanged -= new PropertyChangedEventHandler(this.ColumnsConfigurationPropertyChanged);

                if (oldDataContext as GenericSettingsEditorTreeViewModel != null)
                {
                    ((GenericSettingsEditorTreeViewModel)oldDataContext).NavigationRequested -= new Action<string>(this.NavigationRequested);
                }
            }

            if (e.NewValue is ISettingsColumnsConfigurationViewModel newDataContext)
            {
                newDataContext.PropertyChanged += new PropertyChangedEventHandler(this.ViewModelPropertyChanged);
                newDataContext.ColumnsConfiguration.PropertyChanged += new PropertyChangedEventHandler(this.ColumnsConfigurationPropertyChanged);
                _columnsConfiguration = newDataContext.ColumnsConfiguration as INotifyPropertyChanged;

                // Only the concrete tree view model offers navigation requests, so other contexts
                // get column sync alone.
                if (newDataContext as GenericSettingsEditorTreeViewModel != null)
                {
                    ((GenericSettingsEditorTreeViewModel)newDataContext).NavigationRequested += new Action<string>(this.NavigationRequested);
                }
            }

            // Runs for any new context, including null; without a configuration it leaves the
            // columns as they are.
            this.UpdateColumnsOrder();
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Replacing the whole ColumnsConfiguration object reorders columns; the handler moves
            // from the previous configuration object to the new one.
            if (e.PropertyName.Equals("ColumnsConfiguration"))
            {
                if (_columnsConfiguration != null)
                {
                    _columnsConfiguration.PropertyChanged -= new PropertyChangedEventHandler(this.ColumnsConfigurationPropertyChanged);
                }

                // The configuration is read from the sender, the view model that raised the
                // change.
                _columnsConfiguration = (sender as ISettingsColumnsConfigurationViewModel)?.ColumnsConfiguration as INotifyPropertyChanged;
                if (_columnsConfiguration != null)
                {
                    _columnsConfiguration.PropertyChanged += new PropertyChangedEventHandler(this.ColumnsConfigurationPropertyChanged);
                }

                this.UpdateColumnsOrder();
            }
        }

        /// <summary>
        /// Notification handler. Update columns order.
        /// </summary>
        /// <param name="sender">Notification sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ColumnsConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only display-index changes reorder columns; other configuration properties are
            // ignored here.
            if (SettingsColumnsConfiguration.IsDisplayIndexPropertyName(e.PropertyName))
            {
                this.UpdateColumnsOrder();
            }
        }

        /// <summary>
        /// Notification handler. Selection changed in a TreeListView.  Update the leaf node which
        /// was previously being edited.
        /// </summary>
        /// <param name="sender">Notification sender.</param>
        /// <param name="e">Event arguments.</param>
        private void TreeListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectedItem != null)
            {
                // Ends editing on the row being left, so at most the current selection stays in
                // edit mode.
                _selectedItem.IsEditing = false;
            }

            // Becomes null when the new selection is not a leaf node.
            _selectedItem = _treeListView.SelectedItem as GenericSettingsEditorLeafNode;
        }

        /// <summary>
        /// Update columns configurations based on new columns order.
        /// </summary>
        /// <param name="sender">Event sender - not used.</param>
        /// <param name="e">Event arguments - not used.</param>
        private void UpdateColumnsConfiguration(object sender, EventArgs e)
        {
            if (ColumnsConfigurationViewModel?.ColumnsConfiguration != null)
            {
                // Each column's Tag is its key in the configuration; the list holds the tags in
                // current visual order.
                var columnsOrder = _treeListView.Columns.Select(x => x.Tag.ToString()).ToList();
                this.ColumnsConfigurationViewModel.ColumnsConfiguration.UpdateDisplayIndexes(columnsOrder);
            }
        }

        /// <summary>
        /// Update columns order according to columns configurations.
        /// </summary>
        private void UpdateColumnsOrder()
        {
            if (ColumnsConfigurationViewModel?.ColumnsConfiguration != null)
            {
                // Entries sorted by display index ascending; for example, a map of Name→1 and
                // Value→0 gives Value then Name.
                var mapItemsOrdered = ColumnsConfigurationViewModel.ColumnsConfiguration.DisplayIndexesMap.OrderBy((v) => v.Value);

                // Snapshot taken before Clear so the existing column objects can be re-added in
                // the new order.
                var existingColumns = _treeListView.Columns.ToList();

                _treeListView.Columns.Clear();
                foreach (var mapItem in mapItemsOrdered)
                {
                    // Columns are matched by Tag against the map key; a column whose Tag has no
                    // entry in the map is not added back.
                    _treeListView.Columns.Add(existingColumns.FirstOrDefault(c => c.Tag.Equals(mapItem.Key)));
                }
            }
        }

        /// <summary>
        /// Handler for the view model's navigation requests; the full node path is handed to the
        /// tree list to bring that item into view.
        /// </summary>
        private void NavigationRequested(string nodePath)
        {
            _treeListView.BringItemIntoViewByFullPath(nodePath);
        }
    }
}
