/*
 * Code-behind for the plot legend configuration window; its constructor only loads the markup.
 */
using System.Windows;

namespace Obtanix.ToolKitWpf.Views.Dialogs
{
    public partial class PlotLegendConfigurationView
    {
        public PlotLegendConfigurationView()
        {
            InitializeComponent();
        }
    }
}
