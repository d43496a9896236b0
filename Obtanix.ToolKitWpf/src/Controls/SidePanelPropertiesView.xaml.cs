/*
 * Code-behind for the side panel properties view; its constructor only loads the view defined in
 * XAML.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for SidePanelPropertiesView.xaml
    /// </summary>
    public partial class SidePanelPropertiesView : UserControl
    {
        public SidePanelPropertiesView()
        {
            InitializeComponent();
        }
    }
}
