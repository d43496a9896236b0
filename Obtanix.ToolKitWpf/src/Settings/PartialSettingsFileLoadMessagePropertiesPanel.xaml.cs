using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Settings
{
  /// <summary>
  /// Interaction logic for PartialSettingsFileLoadMessagePropertiesPanel.xaml.
  /// </summary>
  public partial class PartialSettingsFileLoadMessagePropertiesPanel : UserControl
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public PartialSettingsFileLoadMessagePropertiesPanel()
    {
      // Loads the checkbox defined in the XAML.
      InitializeComponent();
    }
  }
}
