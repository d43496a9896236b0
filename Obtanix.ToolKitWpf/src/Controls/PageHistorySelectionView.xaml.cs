using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for PageHistorySelectionView.xaml
    /// </summary>
    public partial class PageHistorySelectionView : UserControl
    {
        public PageHistorySelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A page chosen in the history is shown.
        /// </summary>
        private void HistoryPage_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PageHistoryViewModel)?.ShowHistoryPage(((FrameworkElement)sender).DataContext);
        }
    }
}
