/*
 * Code-behind for a dialog window whose OK click handler sets a true dialog result.
 */
using System.Windows;

namespace Obtanix.ToolKitWpf.Settings
{
  /// <summary>
  /// Interaction logic for PrecisionView.xaml.
  /// </summary>
  public partial class PrecisionView : CustomWindow
  {
    public PrecisionView()
    {
      this.InitializeComponent();
    }

    private void OkClick(object sender, RoutedEventArgs e)
    {
      // Tells the code that opened this dialog that the user accepted it.
      DialogResult = true;
    }
  }
}
