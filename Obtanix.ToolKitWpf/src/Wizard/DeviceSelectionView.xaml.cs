using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit.Wizard;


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

        /// <summary>A double click on a device goes on with it, as Next does.</summary>
        private void DeviceSelectionListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (deviceSelectionListView.SelectedItem as DeviceViewModel)?.DoubleClicked();
        }
    }
}
