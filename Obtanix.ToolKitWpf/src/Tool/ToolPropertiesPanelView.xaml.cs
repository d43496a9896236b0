using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for ToolPropertiesPanelView.xaml
    /// </summary>
    public partial class ToolPropertiesPanelView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolPropertiesPanelView"/> class.
        /// </summary>
        public ToolPropertiesPanelView()
        {
            // Builds the name, version and description text blocks.
            InitializeComponent();
        }
    }
}
