/*
 * Builds on PagesViewModel to follow the application state service's Designing flag and the open
 * tool document's online-view events. A Designing change raises change notices, tells each page
 * container view model the new mode and reapplies the page collection. Opening a tool document
 * subscribes to its two view events; closing one unsubscribes them.
 */
namespace Obtanix.ToolKit.Navigation
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using Obtanix.DataAccess;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// Online pages functionality
    /// </summary>
    public class OnlinePagesViewModel : PagesViewModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="userInteraction"></param>
        /// <param name="minimumAllowedPages">The minimum page collection when the Tool doesn't define a minimum</param>
        public OnlinePagesViewModel(IServiceProvider serviceProvider, IUserInteraction userInteraction, uint minimumAllowedPages)
            : base(serviceProvider, userInteraction, minimumAllowedPages)
        {
            this.ApplicationStateService.PropertyChanged += this.ApplicationStateServicePropertyChanged;
        }

        public override bool Designing => this.ApplicationStateService.Designing;

        /// <summary>
        /// Resolved from the service provider on each access rather than stored.
        /// </summary>
        private IApplicationStateService ApplicationStateService => (IApplicationStateService)this.ServiceProvider.GetService(typeof(IApplicationStateService));

        private void ApplicationStateServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Designing changes matter; the mode is pushed to each container view model
            // before the page collection is set again from PageContainers.
            if (e.PropertyName.Equals("Designing"))
            {
                this.SignalPropertyChanged("Designing");
                this.SignalPageChanged();
                foreach (var pageContainerViewModel in this.PageContainerViewModels)
                {
                    pageContainerViewModel.ModeChanged(this.Designing);
                }

                this.SetPageCollection(this.PageContainers);
            }
        }

        protected override void ToolDocumentClosed(ToolDocument toolDocument)
        {
            base.ToolDocumentClosed(toolDocument);

            // The base close runs first; the handlers are detached only when a document is still
            // referenced, while the null view change below runs either way.
            if (this.ToolDocument != null)
            {
                this.ToolDocument.CurrentOnlineViewChanged -= this.CurrentViewChanged;
                this.ToolDocument.OnlineViewsChanged -= this.OnlineViewsChanged;
            }

            this.CurrentViewChanged(null);
        }

        protected override void ToolDocumentOpened()
        {
            base.ToolDocumentOpened();

            this.ToolDocument.CurrentOnlineViewChanged += this.CurrentViewChanged;
            this.ToolDocument.OnlineViewsChanged += this.OnlineViewsChanged;
        }

        /// <summary>
        /// A visible-page wrapper is unwrapped to its full page collection; any other value is cast
        /// directly, so a type other than PageContainerCollection throws InvalidCastException.
        /// </summary>
        protected override PageContainerCollection CreatePageContainerCollection(IPageContainerCollection pageContainers) =>
            pageContainers is VisiblePageContainerCollection visiblePageContainerCollection ?
                visiblePageContainerCollection.FullPageCollection :
                (PageContainerCollection)pageContainers;

        /// <summary>
        /// Only the first page container view model is signalled, and First throws if there is
        /// none.
        /// </summary>
        private void OnlineViewsChanged()
        {
            this.PageContainerViewModels.First().SignalItemImageChanged();
        }
    }
}
