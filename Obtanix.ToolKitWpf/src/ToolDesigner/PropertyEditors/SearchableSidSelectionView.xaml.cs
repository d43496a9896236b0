/*
 * Code-behind for the searchable SID grid: a selection change, or the Return key, writes the
 * grid's selected item into the SidSpecSelectorPropertiesViewModel that is the grid's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for SearchableSidSelectionView.xaml
    /// </summary>
    public partial class SearchableSidSelectionView : UserControl
    {
        public SearchableSidSelectionView()
        {
            InitializeComponent();
        }

        void _dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return writes the selected item again even when the selection did not change, so
            // pressing it on the current row still assigns CurrentSelection.
            if (e.Key == Key.Return)
            {
                // The as-cast yields null for any other DataContext type, and the view model is
                // then left untouched.
                SidSpecSelectorPropertiesViewModel viewModel = _dataGrid.DataContext as SidSpecSelectorPropertiesViewModel;
                if (viewModel != null)
                {
                    // With no row selected, SelectedItem is null and CurrentSelection becomes
                    // null.
                    viewModel.CurrentSelection = (Obtanix.Sid.SidFileProperties)_dataGrid.SelectedItem;
                }
            }
        }

        void _dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SidSpecSelectorPropertiesViewModel viewModel = _dataGrid.DataContext as SidSpecSelectorPropertiesViewModel;
            if (viewModel != null)
            {
                viewModel.CurrentSelection = (Obtanix.Sid.SidFileProperties)_dataGrid.SelectedItem;
            }
        }
    }
}
