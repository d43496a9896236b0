using System.ComponentModel.Design;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// The offline settings editors (OfflineSettingsEditorViewModel), one per offline editor
    /// button, their windows made by the application's ISettingsViewFactory.
    /// </summary>
    public partial class SettingsManagerService
    {
        private OfflineSettingsEditorViewModel OfflineEditorOf(OfflineEditorButtonDescriptor button)
        {
            return _editors.OfType<OfflineSettingsEditorViewModel>().FirstOrDefault(editor => ReferenceEquals(editor.Button, button));
        }

        /// <summary>
        /// Like a designed editor, the offline editor gets services of its own over the
        /// application's; opened for designing it designs the button's pages.
        /// </summary>
        private OfflineSettingsEditorViewModel OpenOfflineEditor(OfflineEditorButtonDescriptor button, IParameterDocument parameterDocument, bool forDesigning)
        {
            OfflineSettingsEditorViewModel editor = null;
            editor = new OfflineSettingsEditorViewModel(_userInteraction, button, parameterDocument, new ServiceContainer(_serviceProvider),
                () => EditorClosed(editor), forDesigning, (pagesViewModel, serviceProvider) => new PageHistoryViewModel(serviceProvider, pagesViewModel));
            _editors.Add(editor);
            var viewFactory = (ISettingsViewFactory)_serviceProvider.GetService(typeof(ISettingsViewFactory));
            ((IWindowView)viewFactory?.GetView(editor, _userInteraction.Owner))?.Show();
            var designEnvironment = forDesigning
                ? ((IDesignEnvironmentProvider)_serviceProvider.GetService(typeof(IDesignEnvironmentProvider)))?.DesignEnvironment
                : null;
            if (designEnvironment != null)
            {
                editor.LoadDesignEnvironment(designEnvironment);
            }
            return editor;
        }
    }
}
