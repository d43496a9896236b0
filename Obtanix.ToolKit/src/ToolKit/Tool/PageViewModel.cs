using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The page shown: the current page of its PagesViewModel, with the registry that joins the
    /// page's controls to the parameter documents of their devices and the polling group
    /// provider they poll through. Subclasses say where the polling group provider comes from
    /// and tell the registry when documents come and go.
    /// </summary>
    public abstract partial class PageViewModel : IDisposable
    {
        private IParameterPollingGroupProvider _pollingGroupProvider;

        protected PageViewModel(PagesViewModel pagesViewModel, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            PagesViewModel = pagesViewModel;
            ServiceProvider = serviceProvider;
            UserInteraction = userInteraction;
            PagesViewModel.CurrentPageChanging += PagesViewModelCurrentPageChanging;
            PagesViewModel.CurrentPageChanged += PagesViewModelCurrentPageChanged;
        }

        /// <summary>
        /// Raised before the page shown changes.
        /// </summary>
        public event Action CurrentPageChanging;

        /// <summary>
        /// Raised with the page now shown.
        /// </summary>
        public event Action<Page> CurrentPageChanged;

        public PagesViewModel PagesViewModel { get; }

        public IServiceProvider ServiceProvider { get; }

        public IUserInteraction UserInteraction { get; }

        public Page CurrentPage => PagesViewModel.CurrentPage;

        public Page Page => CurrentPage;

        /// <summary>
        /// The tool's layout version; -1 when the services hold no ILayoutVersionProvider.
        /// </summary>
        public int LayoutVersion => ServiceProvider?.GetService(typeof(ILayoutVersionProvider)) is ILayoutVersionProvider layoutVersionProvider ? layoutVersionProvider.LayoutVersion : -1;

        public ParameterDocumentUserRegistry ParameterDocumentUserRegistry { get; private set; }

        /// <summary>
        /// The polling group provider of the page's controls, made on first use.
        /// </summary>
        public IParameterPollingGroupProvider PollingGroupProvider()
        {
            return _pollingGroupProvider ?? (_pollingGroupProvider = CreatePollingGroupProvider());
        }

        public virtual void Dispose()
        {
            PagesViewModel.CurrentPageChanging -= PagesViewModelCurrentPageChanging;
            PagesViewModel.CurrentPageChanged -= PagesViewModelCurrentPageChanged;
            ParameterDocumentUserRegistry?.Dispose();
            DeletePollingGroupProvider();
            DetachContainerPage();
        }

        protected void Initialize(ParameterDocumentUserRegistry parameterDocumentUserRegistry)
        {
            ParameterDocumentUserRegistry = parameterDocumentUserRegistry;
        }

        protected abstract IParameterPollingGroupProvider CreatePollingGroupProvider();

        /// <summary>
        /// Drops the polling group provider; the next use makes a new one.
        /// </summary>
        protected void DeletePollingGroupProvider()
        {
            var pollingGroupProvider = _pollingGroupProvider;
            _pollingGroupProvider = null;
            pollingGroupProvider?.Dispose();
        }

        protected void ParameterDocumentAvailable(IParameterDocument parameterDocument)
        {
            ParameterDocumentUserRegistry?.ParametersAvailable(parameterDocument);
        }

        protected void ParameterDocumentUnavailable(IParameterDocument parameterDocument)
        {
            ParameterDocumentUserRegistry?.ParametersUnavailable(parameterDocument);
        }

        private void PagesViewModelCurrentPageChanging()
        {
            CurrentPageChanging?.Invoke();
        }

        private void PagesViewModelCurrentPageChanged(Page page)
        {
            CurrentPageChanged?.Invoke(page);
            SwitchContainerPage(page);
        }
    }
}
