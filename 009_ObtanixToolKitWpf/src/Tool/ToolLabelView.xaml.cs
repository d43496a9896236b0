using Obtanix.ToolKitWpf.Controls;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for ToolLabelView.xaml
    /// </summary>
    public partial class ToolLabelView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolLabelView"/> class.
        /// </summary>
        public ToolLabelView()
        {
            // Builds the highlighting text block declared in the markup.
            InitializeComponent();
        }
    }
}
