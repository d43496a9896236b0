/*
 * Code-behind for a WPF user control whose layout comes from its XAML, loaded in the constructor.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    /// <summary>
    /// Interaction logic for DataSeriesPropertiesView.xaml
    /// </summary>
    public partial class DataSeriesPropertiesView : UserControl
    {
        public DataSeriesPropertiesView()
        {
            InitializeComponent();
        }
    }
}
