using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// Interaction logic for MessageView.xaml
    /// </summary>
    public partial class MessageView : UserControl
    {
        /// <summary>
        /// Shows MessageText from its MessageViewModel data context, wrapped.
        /// </summary>
        public MessageView()
        {
            InitializeComponent();
        }
    }
}
