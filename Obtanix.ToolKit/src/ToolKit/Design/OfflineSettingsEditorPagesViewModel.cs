/*
 * A page list view model for the offline settings editor that keeps the settings manager in step
 * with page changes and edit requests. The constructor stores itself on the button descriptor, so
 * the descriptor and this view model refer to each other. Each override looks up
 * SettingsManagerService from the service provider, asks it to activate an editor for the
 * descriptor, and then hands on to the base PagesViewModel.
 */
using System;
using System.Linq;

using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    public class OfflineSettingsEditorPagesViewModel : PagesViewModel
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly OfflineEditorButtonDescriptor _buttonDescriptor;

        public OfflineSettingsEditorPagesViewModel(OfflineEditorButtonDescriptor buttonDescriptor, 
                                                   IServiceProvider serviceProvider, 
                                                   IUserInteraction userInteraction,
                                                   bool isDesigning,
                                                   uint minimumAllowedPages)
            : base(buttonDescriptor, serviceProvider, userInteraction, isDesigning, minimumAllowedPages)
        {
            _serviceProvider = serviceProvider;
            _buttonDescriptor = buttonDescriptor;
            // Back-reference from the descriptor to this view model, set once here and never
            // cleared in this class.
            _buttonDescriptor.PagesViewModel = this;
        }


        #region Implemetation

        public override void CurrentPageItemChanged(PageViewModel pageItem)
        {
            // The service is resolved on every call rather than cached; if the provider returns
            // null, the call below throws NullReferenceException.
            SettingsManagerService settingsManagerService = (SettingsManagerService) _serviceProvider.GetService(typeof (SettingsManagerService));

            // The offline editor is activated for the whole descriptor, not for pageItem, and this
            // happens before the base class handles the page change.
            settingsManagerService.ActivateOfflineSettingsEditorForDesigning(_buttonDescriptor);
            
            base.CurrentPageItemChanged(pageItem);
        }

        /// <summary>
        /// adds a page right after the selected page,
        /// then moves the CurrentPage to this page
        /// </summary>
        public override void InsertPageAfter()
        {
            InsertNewPageAfter();

            // CurrentPage is read from the enumerator's position after the insert, so the insert
            // must run first.
            CurrentPage = PageEnumerator.Current;
        }

        /// <summary>
        /// Calls the SettingsManagerService to open the Settings editor to the first selected page's parameters
        /// </summary>
        public override void EditSelectedPage()
        {
            SettingsManagerService settingsManagerService = (SettingsManagerService) _serviceProvider.GetService(typeof (SettingsManagerService));

            // First() throws InvalidOperationException when no page is selected; with several
            // selected, only the first is opened.
            settingsManagerService.ActivateDesignedSettingsEditorToPage(_buttonDescriptor,
                                                                        SelectedPageItems.First().Page);
            base.EditSelectedPage();
        }

        #endregion //Implementation
    }
}
