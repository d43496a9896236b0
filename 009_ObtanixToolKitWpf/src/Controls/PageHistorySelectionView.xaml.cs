using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for PageHistorySelectionView.xaml
    /// </summary>
    public partial class PageHistorySelectionView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; no behaviour is added here.
        /// </summary>
        public PageHistorySelectionView()
        {
            InitializeComponent();
        }
    }
}
