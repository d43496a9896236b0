using System.Windows;
using System.Windows.Controls;


namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// Interaction logic for DeviceSelectionView.xaml
    /// </summary>
    public partial class DeviceSelectionView : UserControl
    {
        /// <summary>
        /// Shows the sessions bound from DeviceSelector.DeviceViewModels.
        /// </summary>
        public DeviceSelectionView()
        {
            InitializeComponent();
        }
    }
}
