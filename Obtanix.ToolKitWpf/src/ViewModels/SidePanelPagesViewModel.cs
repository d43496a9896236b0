/*
 * Side-panel wrapper over a shared PagesViewModel. It exposes the same page container collection,
 * writes the chosen page back as the current page, and raises ClosePagesRequested for the host to
 * act on.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class SidePanelPagesViewModel : INotifyPropertyChanged
    {
        private PagesViewModel _pagesViewModel;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action ClosePagesRequested;

        public SidePanelPagesViewModel(PagesViewModel pagesViewModel)
        {
            _pagesViewModel = pagesViewModel;
        }

        public ObservableCollection<PageContainerViewModel> PageContainerViewModels
        {
            // Returns the pages view model's own collection, so additions and removals there show
            // here directly.
            get { return _pagesViewModel.PageContainerViewModels; }
        }

        public void ClosePages()
        {
            ClosePagesRequested?.Invoke();
        }

        public void SetSelectedPage(PageContainerViewModel pageContainerViewModel)
        {
            _pagesViewModel.CurrentPageContainerViewModel = pageContainerViewModel;
        }
    }
}
