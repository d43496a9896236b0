/*
 * Connects four routed commands of a window to two navigation view models: PageHistoryBack and
 * PageHistoryForward go to a page history model, and PreviousPage and NextPage go to a pages
 * model. Each command gets a RelayCommandBinding, built lazily by its property and registered
 * through the base class's AddCommandBindings hook. The binding's handlers pass the enablement
 * check and the action to the matching view model. Page changes can happen without any user input,
 * so the adapter listens to the pages model's CurrentPageChanged event and asks WPF to re-query
 * command state. Dispose detaches that handler and the bindings' handlers, and drops both model
 * references.
 */
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKitWpf.Commands
{
    public class PageNavCommandsAdapter : BaseCommandsAdapter
    {
        /// <summary>
        /// Static, so every element and every adapter instance share one command object; WPF
        /// matches routed CanExecute and Executed events against it to find this adapter's
        /// bindings.
        /// </summary>
        public static RoutedCommand PreviousPage = new RoutedCommand();
        public static RoutedCommand NextPage = new RoutedCommand();
        public static RoutedCommand PageHistoryBack = new RoutedCommand();
        public static RoutedCommand PageHistoryForward = new RoutedCommand();

        /// <summary>
        /// Dispose sets this to null, after which both history checks report false and both history
        /// actions do nothing.
        /// </summary>
        private PageHistoryViewModel _pageHistoryVm;
        /// <summary>
        /// Supplies previous/next navigation and the CurrentPageChanged event this adapter listens
        /// to; Dispose unsubscribes from it and clears it.
        /// </summary>
        private ToolKit.Navigation.PagesViewModel _pagesViewModel;

        /// <summary>
        /// Backing fields for the lazily built bindings; each is created on the first access of its
        /// property and reused after that, so AddCommandBindings and Dispose work on the same
        /// instance.
        /// </summary>
        private RelayCommandBinding _historyBackCommandBinding;
        private RelayCommandBinding _historyForwardCommandBinding;
        private RelayCommandBinding _previousPageCommandBinding;
        private RelayCommandBinding _nextPageCommandBinding;

        public PageNavCommandsAdapter(Window window, PageHistoryViewModel pageHistoryVm,
            ToolKit.Navigation.PagesViewModel pagesViewModel) 
            : base(window)
        {
            _pageHistoryVm = pageHistoryVm;
            _pagesViewModel = pagesViewModel;
            // While this handler is attached, the view model holds a reference to the adapter;
            // only Dispose removes it.
            _pagesViewModel.CurrentPageChanged += _pagesViewModel_CurrentPageChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Because the field is nulled below, a second Dispose call skips the unsubscribe.
            if (_pagesViewModel != null)
            {
                _pagesViewModel.CurrentPageChanged -= _pagesViewModel_CurrentPageChanged;
                _pagesViewModel = null;
            }

            _pageHistoryVm = null;

            // These go through the properties rather than the fields, so a binding that was never
            // requested is created here and its handlers are removed at once.
            HistoryBackCommandBinding.Dispose();
            HistoryForwardCommandBinding.Dispose();
            PreviousPageCommandBinding.Dispose();
            NextPageCommandBinding.Dispose();
        }

        #region Command bindings
        /// <summary>
        /// Builds the binding on first use, pairing PageHistoryBack with GoHistoryBack as the
        /// action and CanGoHistoryBack as the enablement check.
        /// </summary>
        private RelayCommandBinding HistoryBackCommandBinding
        {
            get
            {
                if (_historyBackCommandBinding == null)
                {
                    _historyBackCommandBinding = new RelayCommandBinding(PageHistoryBack, GoHistoryBack, CanGoHistoryBack);
                }
                return _historyBackCommandBinding;
            }
        }
        private RelayCommandBinding HistoryForwardCommandBinding
        {
            get
            {
                if (_historyForwardCommandBinding == null)
                {
                    _historyForwardCommandBinding = new RelayCommandBinding(PageHistoryForward, GoHistoryForward, CanGoHistoryForward);
                }
                return _historyForwardCommandBinding;
            }
        }
        private RelayCommandBinding PreviousPageCommandBinding
        {
            get
            {
                if (_previousPageCommandBinding == null)
                {
                    _previousPageCommandBinding = new RelayCommandBinding(PreviousPage, NavigatePrevious, CanNavigatePrevious);
                }
                return _previousPageCommandBinding;
            }
        }
        private RelayCommandBinding NextPageCommandBinding
        {
            get
            {
                if (_nextPageCommandBinding == null)
                {
                    _nextPageCommandBinding = new RelayCommandBinding(NextPage, NavigateNext, CanNavigateNext);
                }
                return _nextPageCommandBinding;
            }
        }

        /// <summary>
        /// Each binding matches a different command, so the order of registration does not change
        /// which handler answers.
        /// </summary>
        internal override void AddCommandBindings()
        {
            AddCommandBinding(HistoryBackCommandBinding);
            AddCommandBinding(HistoryForwardCommandBinding);
            AddCommandBinding(PreviousPageCommandBinding);
            AddCommandBinding(NextPageCommandBinding);
        }

        /// <summary>
        /// History commands stay disabled while the history model is absent; otherwise they follow
        /// its CanNavigateBackwards answer.
        /// </summary>
        private bool CanGoHistoryBack(object parameter)
        {
            return _pageHistoryVm != null && _pageHistoryVm.CanNavigateBackwards();
        }
        private void GoHistoryBack(object parameter)
        {
            _pageHistoryVm?.NavigateBackwards();
        }
        private bool CanGoHistoryForward(object parameter)
        {
            return _pageHistoryVm != null && _pageHistoryVm.CanNavigateForwards();
        }
        private void GoHistoryForward(object parameter)
        {
            _pageHistoryVm?.NavigateForwards();
        }

        /// <summary>
        /// Page commands query the pages model directly; none of the four page and history handlers
        /// uses the command parameter.
        /// </summary>
        private bool CanNavigatePrevious(object parameter)
        {
            return _pagesViewModel.CanGotoPreviousPage();
        }
        private void NavigatePrevious(object parameter)
        {
            _pagesViewModel.GotoPreviousPage();
        }
        private bool CanNavigateNext(object parameter)
        {
            return _pagesViewModel.CanGotoNextPage();
        }
        private void NavigateNext(object parameter)
        {
            _pagesViewModel.GotoNextPage();
        }
        #endregion

        /// <summary>
        /// A page change made in code raises no input event, so WPF would not re-query on its own;
        /// InvalidateRequerySuggested makes it raise RequerySuggested and re-evaluate CanExecute
        /// for PreviousPage, NextPage and every other command.
        /// </summary>
        private void _pagesViewModel_CurrentPageChanged(ToolKit.Tool.Page page)
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
