/*
 * Side-panel properties view showing the current page's name and the nodes picked in the run-mode
 * selection service, which it takes from QuickToolService. It raises PropertyChanged for PageName
 * when the page changes and for SelectedItems when the selection changes. Switching pages or
 * disconnecting from the network clears all selections. Dispose detaches only the page-change
 * handler.
 */
using System;
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class SidePanelPropertiesViewModel : INotifyPropertyChanged
    {
        private PagesViewModel _pagesViewModel;
        private IRunModeSelectionService _selectionService;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action ClosePropertiesRequested;

        public SidePanelPropertiesViewModel(PagesViewModel pagesViewModel, IServiceProvider serviceProvider)
        {
            _pagesViewModel = pagesViewModel;
            _pagesViewModel.CurrentPageChanged += _pagesViewModel_CurrentPageChanged;

            // The as cast yields null if no QuickToolService is registered, and the next line
            // would then throw NullReferenceException.
            var quickToolService = serviceProvider.GetService(typeof(QuickToolService)) as QuickToolService;
            _selectionService = quickToolService.SelectionService;
            _selectionService.SelectionChanged += _selectionService_SelectionChanged;
        }

        public void Dispose()
        {
            _pagesViewModel.CurrentPageChanged -= _pagesViewModel_CurrentPageChanged;
        }

        public string PageName
        {
            get { return _pagesViewModel.CurrentPage?.DisplayName; }
            // Unlike the getter, the setter requires a current page; it renames that page with a
            // new LocalizedString built from the text.
            set { _pagesViewModel.CurrentPage.Name = new LocalizedString(value); }
        }

        public object[] SelectedItems => _selectionService.SelectedNodes;

        public void CloseProperties()
        {
            ClosePropertiesRequested?.Invoke();
        }

        public void NetworkDisconnected()
        {
            _selectionService.ClearAllSelections();
        }

        private void _selectionService_SelectionChanged(Node[] nodes)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedItems)));
        }

        private void _pagesViewModel_CurrentPageChanged(Page page)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PageName)));
            // Runs on every page switch, after the page-name notification, so no node selection
            // carries over to the new page.
            _selectionService.ClearAllSelections();
        }
    }
}
