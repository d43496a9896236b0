using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Settings
{
  /// <summary>
  /// Interaction logic for AddDefaultValuesView.xaml.
  /// </summary>
  public partial class AddDefaultValuesView : UserControl
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public AddDefaultValuesView()
    {
      // Loads the markup; the view model is supplied through DataContext.
      InitializeComponent();
    }
  }
}
