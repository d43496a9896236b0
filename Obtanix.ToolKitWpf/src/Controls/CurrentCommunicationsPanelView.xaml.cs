/*
 * Code-behind for a user control whose only work is loading its XAML layout in the constructor.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for CurrentCommunicationsPanelView.xaml
    /// </summary>
    public partial class CurrentCommunicationsPanelView : UserControl
    {
        public CurrentCommunicationsPanelView()
        {
            InitializeComponent();
        }
    }
}
