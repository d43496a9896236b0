using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Settings
{
  /// <summary>
  /// Interaction logic for NameDifferencesPanelView.xaml.
  /// </summary>
  public partial class NameDifferencesPanelView : UserControl
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public NameDifferencesPanelView()
    {
      // Loads the three grids and their bindings from the XAML.
      InitializeComponent();
    }

  }
}
