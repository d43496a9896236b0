/*
 * Code-behind for the side panel parameter tree; its constructor only loads the view defined in
 * XAML.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for SidePanelParameterTreeView.xaml
    /// </summary>
    public partial class SidePanelParameterTreeView : UserControl
    {
        public SidePanelParameterTreeView()
        {
            InitializeComponent();
        }
    }
}
