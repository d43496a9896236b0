using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Obtanix.ToolKitCore.ToolValidation;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.ViewModels;

namespace Obtanix.ToolKit.Design
{
  /// <summary>
  /// Interaction logic for ValidationPanelView.xaml
  /// </summary>
  public partial class ValidationPanelView : UserControl
  {
    public ValidationPanelView()
    {
      InitializeComponent();
    }

    // NOTE: This event handler adjusts the top margin of the empty-result message to display below the DataGrid's column header.
    private void OnValidationResultsColumnHeaderLoaded(object sender, RoutedEventArgs e)
    {
      DataGridColumnHeader columnHeader = sender as DataGridColumnHeader;
      if (columnHeader != null)
      {
        Thickness borderThickness = _validationResultsDataGrid.BorderThickness;
        Thickness margin = new Thickness(borderThickness.Left, columnHeader.ActualHeight, borderThickness.Right, borderThickness.Bottom);
        if (_emptyDataTextBlock.Margin != margin)
        {
          _emptyDataTextBlock.Margin = margin;
        }
      }
    }

    private void _validationResultsDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Every selection is cleared at once, so rows can never stay selected.
      _validationResultsDataGrid.UnselectAllCells();
    }

    /// <summary>
    /// A result double-clicked is gone to: its component is selected in its view.
    /// </summary>
    private void ValidationResultsDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if ((e.OriginalSource as FrameworkElement)?.DataContext is IValidationResult validationResult)
      {
        (_validationResultsDataGrid.DataContext as ValidationPanelViewModel)?.Navigate(validationResult);
      }
    }
  }
}
