using Obtanix.ToolKitWpf;
using Obtanix.ToolKitWpf.Tool;
using System.Windows;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for TrendChartWindow.xaml
    /// </summary>
    public partial class TrendChartWindow : CustomWindow
    {
        /// <summary>
        /// Initialzes a new instance of the <see cref="TrendChartWindow"/> class.
        /// </summary>
        public TrendChartWindow()
            : base()
        {
            // Builds the chart view hosted in the root grid; the data context is set by the window
            // service.
            InitializeComponent();
        }
    }
}
