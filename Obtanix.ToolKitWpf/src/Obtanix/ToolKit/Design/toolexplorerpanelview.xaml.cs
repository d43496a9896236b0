/*
 * Keeps the height of the tool explorer row, which sits above a grid splitter and a properties
 * row, in a shared application property so the splitter position lasts. On load the stored height
 * is applied, or the current height is stored if none exists yet. The row's maximum height is kept
 * so the properties row can never shrink below its minimum. Every size handler does nothing before
 * load and on width-only changes.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf;

namespace Obtanix.ToolKit.Design
{
  /// <summary>
  /// Interaction logic for ToolExplorerPanelView.xaml
  /// </summary>
  public partial class ToolExplorerPanelView : UserControl
  {
    /// <summary>
    /// Set at the end of the Loaded handler, so size events raised during layout before it are
    /// ignored.
    /// </summary>
    private bool _isLoaded = false;

    public ToolExplorerPanelView()
    {
      InitializeComponent();
    }

    #region EventHandlers
    private void ToolExplorerPanel_Loaded(object sender, RoutedEventArgs e)
    {
      if (WpfApplicationProperties.Singleton.ToolExplorerTabSplitterPosition == null)
      {
        WpfApplicationProperties.Singleton.ToolExplorerTabSplitterPosition = _toolExplorerRow.ActualHeight;
      }
      // The cast cannot fail here, since a null value was just replaced above.
      _toolExplorerRow.Height = new GridLength((double)WpfApplicationProperties.Singleton.ToolExplorerTabSplitterPosition);

      // Example: root 600, splitter 5 and properties minimum 100 give a maximum of 495.
      _toolExplorerRow.MaxHeight = _rootGrid.ActualHeight - _gridSplitterRow.ActualHeight - _propertiesRow.MinHeight;
      _isLoaded = true;
    }
    private void ToolExplorerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (!_isLoaded || !e.HeightChanged)
      {
        return;
      }
      // Dragging the splitter changes this row's height, and that height is recorded as the new
      // splitter position.
      WpfApplicationProperties.Singleton.ToolExplorerTabSplitterPosition = _toolExplorerRow.ActualHeight;
    }
    private void RootGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (!_isLoaded || !e.HeightChanged)
      {
        return;
      }
      _toolExplorerRow.MaxHeight = _rootGrid.ActualHeight - _gridSplitterRow.ActualHeight - _propertiesRow.MinHeight;
    }
    private void ToolExplorerPanelView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (!_isLoaded || !e.HeightChanged)
      {
        return;
      }
      if (WpfApplicationProperties.Singleton.ToolExplorerTabSplitterPosition == null)
      {
        WpfApplicationProperties.Singleton.ToolExplorerTabSplitterPosition = _toolExplorerRow.ActualHeight;
      }
      // Gives the whole change in the panel's height to the explorer row, so the properties row
      // keeps its size. Example: row 300, panel grows from 600 to 650, row becomes 350. A shrink
      // past the row's height is clamped to 0.
      _toolExplorerRow.Height = new GridLength(System.Math.Max(0, _toolExplorerRow.ActualHeight + (e.NewSize.Height - e.PreviousSize.Height)));
      _toolExplorerRow.MaxHeight = _rootGrid.ActualHeight - _gridSplitterRow.ActualHeight - _propertiesRow.MinHeight;
    }
    #endregion
  }
}
