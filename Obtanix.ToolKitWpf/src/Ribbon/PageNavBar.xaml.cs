using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.ViewModels.Ribbon;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for PageNavBar.xaml
    /// </summary>
    public partial class PageNavBar : UserControl
    {
        /// <summary>
        /// Holds the back and forward history split buttons and the page tree combo box declared in
        /// the XAML.
        /// </summary>
        public PageNavBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A page chosen in the back or forward list is shown by going back or forward to it.
        /// </summary>
        private void HistoryPage_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainWindowToolBarViewModel toolBarViewModel)
            {
                toolBarViewModel.PageHistoryViewModel.ShowHistoryPage(((FrameworkElement)sender).DataContext);
            }
            else if (DataContext is Obtanix.ToolKit.Tool.OfflineSettingsEditorViewModel offlineSettingsEditor)
            {
                offlineSettingsEditor.PageHistoryViewModel.ShowHistoryPage(((FrameworkElement)sender).DataContext);
            }
        }
    }
}
