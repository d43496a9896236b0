/*
 * Connects the data grid control to its DataGridViewModel, which it obtains from DataContext.
 * DataContextChanged moves the selection, visibility and property-change subscriptions to each new
 * view model. Header clicks on the mapped columns are turned into view model sorts, and sort
 * changes coming back from the view model set the column's sort arrow. The control keeps each row
 * view model's IsVisible and IsSelected in step with the grid, and raises SelectedNodesChanged
 * whenever the view model reports a selection change. Dispose detaches the handlers and clears the
 * trend menu item commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.Tool
{
   /// <summary>
   /// Interaction logic for DataGridView.xaml
   /// </summary>
   public partial class DataGridView : UserControl, IDisposable, IRunModeSelectable
   {
      /// <summary>
      /// Sort type to column header, used to find the column whose sort arrow must change.
      /// </summary>
      private readonly Dictionary<DataGridRowsSortType, object> _columnHeaderMap =
         new Dictionary<DataGridRowsSortType, object>();

      /// <summary>
      /// Column header to sort type, used when the user clicks a header; both maps must stay
      /// inverse to each other.
      /// </summary>
      private readonly Dictionary<object, DataGridRowsSortType> _sortTypeMap =
         new Dictionary<object, DataGridRowsSortType>();

      public static readonly DependencyProperty DeleteItemCommandProperty =
         DependencyProperty.Register("DeleteItemCommand", typeof(ICommand),
                                     typeof(DataGridView), new PropertyMetadata(null));

      public event Action<IEnumerable<Node>> SelectedNodesChanged;

      public DataGridView()
      {
         InitializeComponent();

         DataContextChanged += DataGridView_DataContextChanged;

         // Columns 1 and 4 are not mapped, so sorting on them is left to the DataGrid's default
         // behaviour.
         _columnHeaderMap.Add(DataGridRowsSortType.Identifier, _dataGrid.Columns[0].Header);
         _columnHeaderMap.Add(DataGridRowsSortType.Units, _dataGrid.Columns[2].Header);
         _columnHeaderMap.Add(DataGridRowsSortType.Description, _dataGrid.Columns[3].Header);
         _columnHeaderMap.Add(DataGridRowsSortType.ParameterName, _dataGrid.Columns[5].Header);

         _sortTypeMap.Add(_dataGrid.Columns[0].Header, DataGridRowsSortType.Identifier);
         _sortTypeMap.Add(_dataGrid.Columns[2].Header, DataGridRowsSortType.Units);
         _sortTypeMap.Add(_dataGrid.Columns[3].Header, DataGridRowsSortType.Description);
         _sortTypeMap.Add(_dataGrid.Columns[5].Header, DataGridRowsSortType.ParameterName);
      }

      public void Dispose()
      {
         DataContextChanged -= DataGridView_DataContextChanged;

         // DataContext may no longer be a DataGridViewModel, in which case there is nothing to
         // unsubscribe.
         if (DataGridViewModel != null)
         {
            DataGridViewModel.SelectedRowsChanged -= DataGridViewModel_SelectedRowsChanged;
            DataGridViewModel.InvalidateRowsVisibility -= DataGridViewModel_InvalidateRowsVisibility;
            DataGridViewModel.PropertyChanged -= DataGridViewModel_PropertyChanged;
         }

         // TryFindResource returns null when the resource is absent, so a missing menu item is
         // skipped.
         var addToNewTrendMenuItem = TryFindResource("AddToNewTrendMenuItem") as MenuItem;
         if (addToNewTrendMenuItem != null)
         {
            addToNewTrendMenuItem.Command = null;
            addToNewTrendMenuItem.CommandBindings.Clear();
         }
         var addToOldMenuItem = TryFindResource("AddToExistingTrendMenuItem") as MenuItem;
         if (addToOldMenuItem != null)
         {
            addToOldMenuItem.Command = null;
            addToOldMenuItem.CommandBindings.Clear();
         }
      }

      public ICommand DeleteItemCommand
      {
         get => (ICommand)GetValue(DeleteItemCommandProperty);
         set => SetValue(DeleteItemCommandProperty, value);
      }

      private DataGridViewModel DataGridViewModel => DataContext as DataGridViewModel;

      /// <summary>
      /// Unsubscribes from the old view model before subscribing to the new one, so only the
      /// current view model's events reach this control.
      /// </summary>
      private void DataGridView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if (e.OldValue is DataGridViewModel oldViewModel)
         {
            oldViewModel.SelectedRowsChanged -= DataGridViewModel_SelectedRowsChanged;
            oldViewModel.InvalidateRowsVisibility -= DataGridViewModel_InvalidateRowsVisibility;
            oldViewModel.PropertyChanged -= DataGridViewModel_PropertyChanged;
         }

         if (e.NewValue is DataGridViewModel newViewModel)
         {
            newViewModel.SelectedRowsChanged += DataGridViewModel_SelectedRowsChanged;
            newViewModel.InvalidateRowsVisibility += DataGridViewModel_InvalidateRowsVisibility;
            newViewModel.PropertyChanged += DataGridViewModel_PropertyChanged;
         }
      }

      private void DataGridViewModel_InvalidateRowsVisibility()
      {
         UpdateRowsVisibility();
      }

      private void DataGridViewModel_SelectedRowsChanged()
      {
         if (SelectedNodesChanged != null)
         {
            // Passes null because GetSelectedNodes does not use its argument.
            SelectedNodesChanged(GetSelectedNodes(null));
         }
      }

      private void DataGridViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName.Equals("SortDirection") ||
             e.PropertyName.Equals("SortType"))
         {
            // Requires SortType to be one of the four mapped sort types, because the dictionary
            // indexer and the column lookup assume a match.
            GetColumn(_columnHeaderMap[DataGridViewModel.SortType]).SortDirection = GetSortDirection();
         }
      }

      private ListSortDirection? GetSortDirection()
      {
         // NotSet gives null, which removes the arrow, Ascending gives Ascending, and any other
         // value gives Descending.
         return DataGridViewModel.SortDirection == SortDirection.NotSet ? (ListSortDirection?)null :
            DataGridViewModel.SortDirection == SortDirection.Ascending ? ListSortDirection.Ascending :
            ListSortDirection.Descending;
      }

      private DataGridColumn GetColumn(object header)
      {
         foreach (var column in _dataGrid.Columns)
         {
            if (column.Header.Equals(header))
            {
               return column;
            }
         }

         return null;
      }

      /// <summary>
      /// Every selected row's Descriptor must be a Node, because the cast is applied to each one as
      /// the sequence is enumerated.
      /// </summary>
      public IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e)
      {
         return DataGridViewModel.SelectedRowDescriptors.Select(row => (Node)row.Descriptor);

      }

      private void _dataGrid_Sorting(object sender, DataGridSortingEventArgs e)
      {
         if (DataGridViewModel == null)
         {
            return;
         }

         var columnHeader = e.Column.Header.ToString();

         // Unmapped headers return without setting Handled, so the DataGrid sorts those columns
         // itself.
         if (!_sortTypeMap.ContainsKey(columnHeader))
         {
            return;
         }

         DataGridViewModel.Sort(_sortTypeMap[columnHeader]);
         // Marks the event handled so the DataGrid does not reorder the rows itself; the view
         // model's order stands, and row visibility is then recomputed for the new order.
         e.Handled = true;
         UpdateRowsVisibility();
      }

      /// <summary>
      /// Set by CopyingRowClipboardContent and consumed by the next key-up; the finally block
      /// always clears it.
      /// </summary>
      private bool _copyingToClipboard = false;
      private void _dataGrid_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
      {
         _copyingToClipboard = true;
      }

      private void _dataGrid_PreviewKeyUp(object sender, KeyEventArgs e)
      {
         try
         {
            if(_copyingToClipboard)
            {
               // Copy the row to the clipboard when Ctrl-C is pressed.
               ApplicationCommands.Copy.Execute(null, this);
               e.Handled = true;
            }
            else if(e.Key == Key.Delete)
            {
               // If the user is typing in a cell, ignore the delete key command. 
               // The case that this is included is when we come back to this method after the user presses delete in a text box.
               // The copy event calls this method with the 'e.Key' value being set to 'Key.Delete'. So the check for _copyingToClipboard
               // is before this if branch to ensure that we know what the key event is intended for.
               if(_dataGrid.SelectedItems.Count > 0)
               {
                  // ContainerFromItem returns null for rows that have no generated container, and
                  // such rows do not block the delete.
                  var selectedRow = _dataGrid.ItemContainerGenerator.ContainerFromItem(_dataGrid.SelectedItem) as DataGridRow;
                  if(selectedRow != null && selectedRow.IsEditing)
                  {
                     e.Handled = true;
                     return;
                  }
               }
               // Fire the Delete command.
               ApplicationCommands.Delete.Execute(null, this);
               e.Handled = true;
            }
            else
            {
               // Keys other than Delete, when no copy is pending, are passed to OnPreviewKeyDown.
               OnPreviewKeyDown(e);
            }
         }
         finally
         {
            _copyingToClipboard = false;
         }
      }

      private void UpdateRowsVisibility()
      {
         // Forces layout first, so row containers and their IsVisible values reflect the current
         // scroll position.
         _dataGrid.UpdateLayout();

         if (_dataGrid.ItemsSource == null)
         {
            return;
         }

         foreach (var item in _dataGrid.ItemsSource)
         {
            var viewModel = item as DataGridRowDescriptorViewModel;
            if (viewModel != null)
            {
               // Rows without a container, for example rows scrolled out of a virtualized view,
               // give null and are marked invisible.
               var row = (DataGridRow)_dataGrid.ItemContainerGenerator.ContainerFromItem(item);

               if (row != null && row.IsVisible)
               {
                  // Writes IsVisible only when the value actually differs.
                  if (!viewModel.IsVisible)
                  {
                     viewModel.IsVisible = true;
                  }
               }
               else if (viewModel.IsVisible)
               {
                  viewModel.IsVisible = false;
               }
            }
         }
      }

      private void _dataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         // Purely horizontal scrolling does not change which rows are visible, so it is ignored.
         if (e.VerticalChange != 0 ||
            e.ViewportHeightChange != 0 ||
            e.ExtentHeightChange != 0)
         {
            UpdateRowsVisibility();
         }
      }

      private void _dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // Clears IsSelected on the removed rows before setting it on the added ones, writing only
         // when the value differs.
         foreach (var item in e.RemovedItems)
         {
            var viewModel = item as DataGridRowDescriptorViewModel;
            if (viewModel != null)
            {
               if (viewModel.IsSelected)
               {
                  viewModel.IsSelected = false;
               }
            }
         }

         foreach (var item in e.AddedItems)
         {
            var viewModel = item as DataGridRowDescriptorViewModel;
            if (viewModel != null)
            {
               if (!viewModel.IsSelected)
               {
                  viewModel.IsSelected = true;
               }
            }
         }
      }
   }
}
