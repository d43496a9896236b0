/*
 * A page list view model for the settings explorer that opens the designed settings editor on
 * whichever page becomes current or is chosen for editing. The constructor casts the view to
 * SettingsView and stores itself on it. Each override resolves SettingsManagerService from the
 * service provider, activates the editor on a page, and then calls the base PagesViewModel.
 */
using System;
using System.Linq;

using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    public class SettingsExplorerPagesViewModel : PagesViewModel
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly BaseView _view;

        public SettingsExplorerPagesViewModel(BaseView view, 
                                              IServiceProvider serviceProvider, 
                                              IUserInteraction userInteraction,
                                              bool isDesigning,
                                              uint minimumAllowedPages)
            : base(view, serviceProvider, userInteraction, isDesigning, minimumAllowedPages)
        {
            _serviceProvider = serviceProvider;
            // The field is typed as BaseView, but the hard cast below throws InvalidCastException
            // for any view that is not a SettingsView. Because of this, the later 'as
            // SettingsView' casts never yield null on a constructed instance.
            _view = view;

            ((SettingsView) view).PagesViewModel = this;
        }

        #region Implemetation

        public override void CurrentPageItemChanged(PageViewModel pageItem)
        {
            SettingsManagerService settingsManagerService = (SettingsManagerService) _serviceProvider.GetService(typeof (SettingsManagerService));

            // The editor follows the page that has just become current; the offline editor instead
            // activates for the whole descriptor.
            settingsManagerService.ActivateDesignedSettingsEditorToPage(_view as SettingsView, 
                                                                        pageItem.Page);

            base.CurrentPageItemChanged(pageItem);
        }

        public override void InsertPageAfter()
        {
            InsertNewPageAfter();
            // The new page becomes current by reading the enumerator after the insert, so this
            // line must come after InsertNewPageAfter.
            CurrentPage = PageEnumerator.Current;
        }

        public override void EditSelectedPage()
        {
            SettingsManagerService settingsManagerService = (SettingsManagerService) _serviceProvider.GetService(typeof (SettingsManagerService));

            // First() throws InvalidOperationException if nothing is selected; any extra selected
            // pages are ignored.
            settingsManagerService.ActivateDesignedSettingsEditorToPage(_view as SettingsView, 
                                                                        SelectedPageItems.First().Page);
            base.EditSelectedPage();
        }

        #endregion //Implementation
    }
}
