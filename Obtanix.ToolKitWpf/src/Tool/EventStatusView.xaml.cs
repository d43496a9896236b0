/*
 * Hosts a DataGrid of events and rebuilds its columns from the EventStatusViewModel in
 * DataContext. The rebuild happens whenever DataContext changes or the view model reports a
 * ColumnViewModels change. Each built column binds its width two-way to its column view model and
 * its cells to one slot of a row's Values. A user drag of column order or width is reported back
 * to the view model. Width handlers and the view model subscription stay attached until
 * DisposeColumns and Dispose remove them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Mouse = System.Windows.Input.Mouse;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Binding = System.Windows.Data.Binding;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for EventStatusView.xaml
    /// </summary>
    public partial class EventStatusView : UserControl, System.IDisposable, IRunModeSelectable
    {
        /// <summary>
        /// Display index captured in ColumnReordering and read in ColumnReordered, because by the
        /// second event the column already has its new position.
        /// </summary>
        int _movingColumnIndex;
        /// <summary>
        /// The column whose width the user is dragging. It is set when a left-button drag changes a
        /// width, and cleared on mouse-up once the width is stored.
        /// </summary>
        private DataGridColumn _columnWidthChanging;

        public event System.Action<IEnumerable<Node>> SelectedNodesChanged;

        public EventStatusView()
        {
            InitializeComponent();
            DataContextChanged += EventStatusViewDataContextChanged;
            _dataGrid.ColumnReordering += ColumnReordering;
            _dataGrid.ColumnReordered += ColumnReordered;
        }

        public void Dispose()
        {
            _dataGrid.ColumnReordering -= ColumnReordering;
            _dataGrid.ColumnReordered -= ColumnReordered;

            DisposeColumns();

            if( EventStatusViewModel != null )
            {
                EventStatusViewModel.PropertyChanged -= EventStatusViewModelPropertyChanged;
            }
        }

        public IEnumerable<Node> GetSelectedNodes( MouseButtonEventArgs e )
        {
            // The mouse event is ignored: the result is always the single Node held in Tag, so Tag
            // must hold a Node.
            return new Node[] { (Node)Tag };
        }

        private void ColumnReordered( object sender, DataGridColumnEventArgs e )
        {
            // Both indices drop by one because CreateColumns puts the help column ahead of the
            // view model's columns. For example, dragging from display index 3 to 1 reports
            // ColumnMoved(2, 0).
            EventStatusViewModel.ColumnMoved( _movingColumnIndex-1, e.Column.DisplayIndex-1 );
        }

        private void ColumnReordering( object sender, DataGridColumnReorderingEventArgs e )
        {
            _movingColumnIndex = e.Column.DisplayIndex;
        }

        /// <summary>
        /// Null whenever DataContext is not an EventStatusViewModel.
        /// </summary>
        EventStatusViewModel EventStatusViewModel { get { return DataContext as EventStatusViewModel; } }

        /// <summary>
        /// Adds the optional help column, then one read-only text column per column view model. All
        /// headers share one context menu whose checkable items toggle each EventStatusColumn's
        /// Visible flag.
        /// </summary>
        private void CreateColumns()
        {
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.SetResourceReference ( StyleProperty, "ContextMenuStyle" );

            DataGridTemplateColumn templateColumn;
            // The help column is used only when the resource is a DataGridTemplateColumn;
            // otherwise the grid starts with the data columns.
            if( FindResource ( "EventStatusHelpColumn" ) is DataGridTemplateColumn )
            {
                templateColumn = (DataGridTemplateColumn)FindResource ( "EventStatusHelpColumn" );
                _dataGrid.Columns.Add( templateColumn );
            }

            // Menu items bind Visible and HeaderText on the EventStatusColumn models, while the
            // headers below bind to the column view models.
            foreach ( EventStatusColumn column in EventStatusViewModel.Columns )
            {
                System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem()
                {
                    Style = Application.Current.FindResource( "MenuItemCheckBoxStyle" ) as Style,
                    DataContext = column,
                    IsCheckable = true
                };
                item.SetBinding( System.Windows.Controls.MenuItem.IsCheckedProperty, "Visible" );
                item.SetBinding( System.Windows.Controls.MenuItem.HeaderProperty, "HeaderText" );

                contextMenu.Items.Add( item );
            }

            int i = 0;
            // i is the column's position in ColumnViewModels and selects which entry of each row's
            // Values the column shows.
            foreach ( EventStatusColumnViewModel columnViewModel in EventStatusViewModel.ColumnViewModels )
            {
                System.Windows.Controls.Primitives.DataGridColumnHeader header = 
                    new System.Windows.Controls.Primitives.DataGridColumnHeader()
                {
                    DataContext = columnViewModel,
                    ContextMenu = contextMenu
                };

                header.SetBinding( System.Windows.Controls.ContentControl.ContentProperty, "HeaderText" );

                DataGridTextColumn column = new DataGridTextColumn()
                {
                    HeaderTemplate = (DataTemplate)Resources[ "DataGridHeaderTemplate" ],
                    Header = header,
                    IsReadOnly = true
                };

                // Right-aligned columns get both a cell style and a header style. Other columns
                // get only a cell style and keep the default header style.
                if( columnViewModel.IsRightAligned )
                {
                    // Precedence of right Aligned columns
                    column.ElementStyle = (Style)Resources[ "RightAlignColumnElementStyle" ];
                    header.Style = (Style)Resources[ "RightAlignColumnHeaderStyle" ];
                }
                else
                {
                    column.ElementStyle = column.ElementStyle = (Style)Resources["DataGridColumnElementStyle"];
                }

                _dataGrid.Columns.Add( column );

                // The width binding is two-way through IntToDataGridLengthConverter: a stored 120
                // shows as 120 pixels, and a negative value shows as Auto.
                BindingOperations.SetBinding( column, DataGridColumn.WidthProperty, new Binding( "Width" )
                {
                    Source = columnViewModel,
                    Mode = BindingMode.TwoWay,
                    Converter = (IntToDataGridLengthConverter)Resources[ "IntToDataGridLengthConverter" ]
                } );

                // For i = 2 the path is "Values[2]", so each row's Values needs an entry for every
                // column view model.
                column.Binding = new Binding( string.Format( "{0}[{1}]", "Values", i ) );

                // Every handler added here is removed again in DisposeColumns before the column is
                // dropped.
                SubscribeToColumnChanging( column );

                ++i;
            }
        }

        private void SubscribeToColumnChanging( DataGridColumn column )
        {
            DependencyPropertyDescriptor
            .FromProperty( DataGridColumn.WidthProperty, typeof( DataGridColumn ) )
            .AddValueChanged( column, ColumnWidthPropertyChanged );
        }

        private void UnsubscribeToColumnChanging( DataGridColumn column )
        {
            DependencyPropertyDescriptor
            .FromProperty( DataGridColumn.WidthProperty, typeof( DataGridColumn ) )
            .RemoveValueChanged( column, ColumnWidthPropertyChanged );
        }

        private int ConvertColumnWidth( DataGridLength width )
        {
            // Auto is stored as -2, which IntToDataGridLengthConverter turns back into Auto
            // because it is negative. Other widths are truncated, so 87.6 pixels is stored as 87.
            if ( width.IsAuto )
            {
                return -2;
            }
            else
            {
                return (int)width.Value;
            }
            
        }

        private void ColumnWidthPropertyChanged( object sender, System.EventArgs e )
        {
            // Width changes made while the left button is up, such as those from the binding, are
            // ignored. Only a user drag starts tracking.
            if (Mouse.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                return;
            }

            _columnWidthChanging = sender as DataGridColumn;
            if ( _columnWidthChanging != null )
            {
                // Waits for the button release, so the view model receives the final dragged width
                // rather than each intermediate one.
                Mouse.AddPreviewMouseUpHandler( _dataGrid, DataGrid_MouseLeftButtonUp );
            }
        }

        private void DataGrid_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            // The handler unhooks itself first, so it runs for a single release.
            Mouse.RemovePreviewMouseUpHandler( _dataGrid, DataGrid_MouseLeftButtonUp );
            if ( _columnWidthChanging != null )
            {
                // CreateColumns gave each header its column view model as DataContext, which is
                // how the dragged column finds its model.
                EventStatusColumnViewModel viewModel = ((System.Windows.Controls.Primitives.DataGridColumnHeader)_columnWidthChanging.Header).DataContext as EventStatusColumnViewModel;
                IValueConverter converter = (IValueConverter)Resources[ "IntToDataGridLengthConverter" ];

                viewModel.Width = ConvertColumnWidth( _columnWidthChanging.Width );
                _columnWidthChanging = null;
            }
        }

        private void EventStatusViewDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            // Old columns and their width handlers are removed before anything else, so a change
            // to a null DataContext leaves an empty grid.
            DisposeColumns();

            EventStatusViewModel oldViewModel = e.OldValue as EventStatusViewModel;
            if( oldViewModel != null )
            {
                oldViewModel.PropertyChanged -= EventStatusViewModelPropertyChanged;
            }

            // The view model is subscribed before the columns are built, so a later
            // ColumnViewModels change triggers a rebuild.
            if ( e.NewValue != null )
            {
                EventStatusViewModel.PropertyChanged += EventStatusViewModelPropertyChanged;
                CreateColumns();
            }
        }

        private void EventStatusViewModelPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Only a ColumnViewModels change rebuilds the columns; other property names are
            // ignored here.
            if( e.PropertyName.Equals( "ColumnViewModels" ) )
            {
                DisposeColumns();
                CreateColumns();
            }
        }

        private void DisposeColumns()
        {
            // The width watchers are removed from every column, including the help column, before
            // the columns are cleared.
            foreach ( DataGridColumn column in _dataGrid.Columns )
            {
                UnsubscribeToColumnChanging( column );
            }

            _dataGrid.Columns.Clear();
        }

        private void _exportButton_Click( object sender, RoutedEventArgs e )
        {
            // When there is no view model, the click does nothing.
            EventStatusViewModel?.Export();
        }

        /// <summary>
        /// A command button sends its command for the selected events (or for all).
        /// </summary>
        private void _commandButton_Click( object sender, RoutedEventArgs e )
        {
            // The command runs only when the sender's DataContext is a CommandButtonViewModel and
            // CanExecute returns true; any other click does nothing.
            if ( ( (FrameworkElement)sender ).DataContext is CommandButtonViewModel commandButton && commandButton.CanExecute() )
            {
                commandButton.Execute();
            }
        }

        /// <summary>
        /// Mirrors the grid's selection into each EventViewModel's IsSelected. A value is written
        /// only where it differs, and items that are not EventViewModel are skipped.
        /// </summary>
        private void _dataGrid_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            foreach ( object o in e.RemovedItems )
            {
                EventViewModel eventViewModel = o as EventViewModel;

                if ( ( eventViewModel != null ) && eventViewModel.IsSelected )
                {
                    eventViewModel.IsSelected = false;
                }
            }

            foreach ( object o in e.AddedItems )
            {
                EventViewModel eventViewModel = o as EventViewModel;

                if ( ( eventViewModel != null ) && !eventViewModel.IsSelected )
                {
                    eventViewModel.IsSelected = true;
                }
            }
        }
    }
}
