using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.SidSelection;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// Wizard panel that asks the user to locate a SID file the device's application needs; its
    /// data context is a SidNotFoundViewModel.
    /// </summary>
    public partial class SidSelectionView : UserControl
    {
        public SidSelectionView()
        {
            InitializeComponent();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as SidNotFoundViewModel)?.BrowseForSidFile();
        }
    }
}
