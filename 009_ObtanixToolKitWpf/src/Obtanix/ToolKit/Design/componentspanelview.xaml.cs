using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Design
{
  /// <summary>
  /// Interaction logic for ComponentsPanelView.xaml
  /// </summary>
  public partial class ComponentsPanelView : UserControl
  {
      public ComponentsPanelView()
      {
          InitializeComponent();
      }

      /// <summary>
      /// Releases the tree view's resources; DesignToolsView calls this when its window closes.
      /// </summary>
      public void Dispose()
      {
          _parametersTreeView.Dispose();
      }
  }
}
