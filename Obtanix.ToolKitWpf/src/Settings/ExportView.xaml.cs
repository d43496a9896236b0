using Obtanix.Utility;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for ExportView.xaml
    /// </summary>
    public partial class ExportView : CustomWindow
    {
        /// <summary>
        /// The constructor
        /// </summary>
        public ExportView()
        {
            // Builds the export window from its XAML before any named element is used.
            InitializeComponent();
        }
    }
}
