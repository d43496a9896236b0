/*
 * Panel with a plots data grid and a properties column split by a grid splitter, whose position is
 * kept as a fraction in ApplicationProperties under the key in
 * PlotPropertiesSplitterPositionIdentifier. The Loaded handler restores the fraction into both
 * column widths, and later width changes of the data grid write it back. The grid's height is
 * published through PlotListViewHeight, left Ctrl moves focus and selection to the grid, and
 * clicks on the Label and Data Log Source headers go to the view model's own sort.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Obtanix.ToolKit;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Controls
{
    public partial class PlotPropertiesPanel : UserControl
    {
        /// <summary>
        /// Stays false until the stored split has been applied, so size changes during first layout
        /// cannot overwrite the stored fraction.
        /// </summary>
        private bool _isLoaded;

        public PlotPropertiesPanel()
        {
            InitializeComponent();            
        }

        private void PlotPropertiesPanelLoaded(object sender, RoutedEventArgs e)
        {
            // With an empty identifier nothing is restored or stored; a missing stored value is
            // first set to an even 0.5 split.
            if (!string.IsNullOrEmpty(PlotPropertiesSplitterPositionIdentifier))
            {
                if (ApplicationProperties.Singleton?.GetProperty(PlotPropertiesSplitterPositionIdentifier) == null)
                {
                    ApplicationProperties.Singleton?.SetProperty(PlotPropertiesSplitterPositionIdentifier, 0.5);
                }

                var value = ApplicationProperties.Singleton?.GetProperty(PlotPropertiesSplitterPositionIdentifier);
                if (value == null) { return; }

                // The fraction becomes two star widths, so 0.3 gives 0.3* and 0.7*, a 30/70 split
                // of the width.
                _plotsListGridColumn.Width = new GridLength((double)value, GridUnitType.Star);
                _plotPropertiesGridColumn.Width =
                    new GridLength(1 - (double)value, GridUnitType.Star);
            }

            _isLoaded = true;
        }

        public static readonly DependencyProperty PlotListViewHeightProperty =
            DependencyProperty.Register("PlotListViewHeight",
                                        typeof(double),
                                        typeof(PlotPropertiesPanel),
                                        new PropertyMetadata(0.0));

        public double PlotListViewHeight
        {
            get { return (double)GetValue(PlotListViewHeightProperty); }
            set { SetValue(PlotListViewHeightProperty, value); }
        }

        public static readonly DependencyProperty PlotPropertiesSplitterPositionIdentifierProperty =
            DependencyProperty.Register("PlotPropertiesSplitterPositionIdentifier",
                                        typeof(string),
                                        typeof(PlotPropertiesPanel),
                                        new PropertyMetadata(string.Empty));

        public string PlotPropertiesSplitterPositionIdentifier
        {
            get { return (string)GetValue(PlotPropertiesSplitterPositionIdentifierProperty); }
            set { SetValue(PlotPropertiesSplitterPositionIdentifierProperty, value); }
        }

        private void _plotsDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A height change only updates PlotListViewHeight, even when the width changed too;
            // the split is saved only on width-only changes after loading.
            if (e.HeightChanged)
            {
                PlotListViewHeight = _plotsDataGrid.ActualHeight;
            }
            else if (_isLoaded & !string.IsNullOrEmpty(PlotPropertiesSplitterPositionIdentifier))
            {
                ApplicationProperties.Singleton.SetProperty(PlotPropertiesSplitterPositionIdentifier,
                                                            GetAvialablePlotsColumnPercentageOfWidth());
            }
        }

        // need to remove splitter's actual width from final calculation, because the  the ActualWidth of the grid
        // does not contain the width of the splitter
        private double GetAvialablePlotsColumnPercentageOfWidth()
        {
            // Example: a 300-wide plots column in a 610-wide root grid with a 10-wide splitter
            // gives 300 / 600 = 0.5.
            return _plotsListGridColumn.ActualWidth / (_rootGrid.ActualWidth - _splitter.ActualWidth);
        }

        private void _plotsDataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Left Ctrl alone, or Up/Down with left Ctrl held, is marked handled so it goes no
            // further along the route, and focus returns to the grid.
            if (e.Key == Key.LeftCtrl || ((e.Key == Key.Up || e.Key == Key.Down) && Keyboard.IsKeyDown(Key.LeftCtrl)))
            {
                e.Handled = true;
                _plotsDataGrid.Focus();
            }
        }

        private void _plotsDataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Releasing left Ctrl selects and focuses the first cell of the selected row.
                if (e.Key == Key.LeftCtrl)
                {
                    e.Handled = true;
                    DataGridCell cell = GetFirstOrDefaultSelectedCell();
                    if (cell != null)
                    {
                        cell.IsSelected = true;
                        cell.Focus();
                    }
                }
            }
            catch
            {
                //eat this exception because we are screwing around with the selection state.
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T in child order, or null
        /// when none exists.
        /// </summary>
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        private DataGridCell GetFirstOrDefaultSelectedCell()
        {
            var row = (DataGridRow)_plotsDataGrid.ItemContainerGenerator.ContainerFromIndex(_plotsDataGrid.SelectedIndex);
            // The row container is null when the selected row has no generated container, for
            // example when it is scrolled out of a virtualized grid.
            if(row == null) { return null; }

            var cells = GetVisualChild<DataGridCellsPresenter>(row).ItemContainerGenerator;
            return cells.ContainerFromIndex(0) as DataGridCell;
        }

        private void _plotsDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            var vm = DataContext as PlotPropertiesPanelViewModel;
            // Without the view model the event is left unhandled, so the DataGrid's default
            // sorting runs.
            if (vm == null) { return; }

            // we are not doing full databindable sorting, we just need to sort column 
            // with datas, so we do custom sorting
            if (e.Column.Header.Equals("Label"))
            {
                vm.Sort(PlotsSortType.Label);
            }
            else if (e.Column.Header.Equals("Data Log Source"))
            {
                vm.Sort(PlotsSortType.SourceName);
            }

            // Marked handled for every column, so headers other than the two above do not sort at
            // all.
            e.Handled = true;
        }
    }
}
