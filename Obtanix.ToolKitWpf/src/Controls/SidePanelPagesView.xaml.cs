/*
 * Passes the page a user picks in the side panel tree to the SidePanelPagesViewModel held as the
 * data context.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for SidePanelPagesView.xaml
    /// </summary>
    public partial class SidePanelPagesView : UserControl
    {
        public SidePanelPagesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the user selects an item in the tree. It acts only when the data context is
        /// the pages view model and the selected item is a page container; any other selection is
        /// ignored.
        /// </summary>
        private void ExtendedTreeView_OnUserSelectedTreeViewItem()
        {
            if (this.DataContext is Obtanix.ToolKitWpf.ViewModels.SidePanelPagesViewModel sidePanelPagesViewModel)
            {
                if (_extendedTreeView.SelectedTreeItem is Obtanix.ToolKit.Navigation.PageContainerViewModel selectedTreeItem)
                {
                    sidePanelPagesViewModel.SetSelectedPage(selectedTreeItem);
                }
            }
        }
    }
}
