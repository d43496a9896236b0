using System;
using System.ComponentModel.Design;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// The designed editors: one per settings view of the tool, opened for designing from the
    /// designer (its view made by the application's ISettingsViewFactory), brought up again while
    /// open. Likewise the offline settings editor of an offline editor button: one per button,
    /// on the device's parameters, or for designing the button's pages.
    /// </summary>
    public partial class SettingsManagerService
    {
        public Page GetCurrentSettingsEditorPage(SettingsView settingsView)
        {
            return DesignedEditorOf(settingsView)?.PagesViewModel?.CurrentPage;
        }

        public void ActivateDesignedSettingsEditorToPage(SettingsView settingsView, Page page, Action<IComponentSelectionService> activated = null)
        {
            var editor = DesignedEditorOf(settingsView) ?? OpenDesignedEditor(settingsView);
            editor.GoToPage(page);
            activated?.Invoke(editor);
        }

        public IComponentSelectionService ActivateDesignedSettingsEditorIfOpen(SettingsView settingsView)
        {
            return DesignedEditorOf(settingsView);
        }

        public void ActivateDesignedSettingsEditorToPage(OfflineEditorButtonDescriptor button, Page page)
        {
            ActivateOfflineSettingsEditorForDesigning(button, page);
        }

        public void ActivateOfflineSettingsEditor(OfflineEditorButtonDescriptor button, IParameterDocument parameterDocument, Page page)
        {
            var editor = OfflineEditorOf(button) ?? OpenOfflineEditor(button, parameterDocument, false);
            editor.GoToPage(page);
        }

        /// <summary>
        /// An editor already open stays on its page unless another is asked for.
        /// </summary>
        public void ActivateOfflineSettingsEditorForDesigning(OfflineEditorButtonDescriptor button, Page page = null, Action<IComponentSelectionService> activated = null)
        {
            var editor = OfflineEditorOf(button);
            if (editor == null)
            {
                editor = OpenOfflineEditor(button, null, true);
                editor.GoToPage(page);
            }
            else if (page != null)
            {
                editor.GoToPage(page);
            }
            activated?.Invoke(editor);
        }

        public IComponentSelectionService ActivateOfflineSettingsEditorIfOpen(OfflineEditorButtonDescriptor button, Page page)
        {
            var editor = OfflineEditorOf(button);
            if (editor != null && page != null)
            {
                editor.GoToPage(page);
            }
            return editor;
        }

        private DesignedSettingsEditorViewModel DesignedEditorOf(SettingsView settingsView)
        {
            return _editors.OfType<DesignedSettingsEditorViewModel>().FirstOrDefault(editor => editor.ContainsSettingsView(settingsView));
        }

        /// <summary>
        /// The editor gets services of its own (its page list, its write limits) over the
        /// application's, so that several editors can be open at once.
        /// </summary>
        private DesignedSettingsEditorViewModel OpenDesignedEditor(SettingsView settingsView)
        {
            var toolDocumentProvider = (IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider));
            DesignedSettingsEditorViewModel editor = null;
            editor = new DesignedSettingsEditorViewModel(_userInteraction, toolDocumentProvider?.ToolDocument, settingsView,
                new ServiceContainer(_serviceProvider), SettingsEditorTitleFactory.CreatedFromView(settingsView),
                (IGapApiService)_serviceProvider.GetService(typeof(IGapApiService)), () => EditorClosed(editor), null, true,
                (pagesViewModel, serviceProvider) => new PageHistoryViewModel(serviceProvider, pagesViewModel),
                (ISettingsActionProvider)_serviceProvider.GetService(typeof(ISettingsActionProvider)));
            _editors.Add(editor);
            var viewFactory = (ISettingsViewFactory)_serviceProvider.GetService(typeof(ISettingsViewFactory));
            ((IWindowView)viewFactory?.GetView(editor, _userInteraction.Owner))?.Show();
            var designEnvironment = ((IDesignEnvironmentProvider)_serviceProvider.GetService(typeof(IDesignEnvironmentProvider)))?.DesignEnvironment;
            if (designEnvironment != null)
            {
                editor.LoadDesignEnvironment(designEnvironment);
            }
            return editor;
        }
    }
}
