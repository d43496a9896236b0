using System.Windows;
using Obtanix.ToolKitWpf.ViewModels.Ribbon;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for DesignRibbonTab.xaml
    /// </summary>
    public partial class DesignRibbonTab
    {
        /// <summary>
        /// The tab's groups are declared entirely in XAML.
        /// </summary>
        public DesignRibbonTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A change chosen in the undo list: it and every later change are undone.
        /// </summary>
        private void UndoHistoryItem_Click(object sender, RoutedEventArgs e)
        {
            var changeOperation = (e.OriginalSource as FrameworkElement)?.DataContext;
            if (DataContext is MainWindowRibbonViewModel ribbonViewModel && ribbonViewModel.UndoRedoViewModel.CanUndoTo(changeOperation))
            {
                ribbonViewModel.UndoRedoViewModel.UndoTo(changeOperation);
            }
        }

        /// <summary>
        /// A change chosen in the redo list: it and every change undone after it are redone.
        /// </summary>
        private void RedoHistoryItem_Click(object sender, RoutedEventArgs e)
        {
            var changeOperation = (e.OriginalSource as FrameworkElement)?.DataContext;
            if (DataContext is MainWindowRibbonViewModel ribbonViewModel && ribbonViewModel.UndoRedoViewModel.CanRedoTo(changeOperation))
            {
                ribbonViewModel.UndoRedoViewModel.RedoTo(changeOperation);
            }
        }
    }
}
