using System.ComponentModel.Design;
using System.Linq;
using Obtanix.Settings;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// A settings file opened for editing goes to the editor chosen for it (EditorSelectionViewModel):
    /// the generic editor, or the designed editor of a settings view of the open tool, run on the
    /// file.
    /// </summary>
    public partial class SettingsManagerService
    {
        public bool EditSettingsFile(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
        {
            var toolDocument = ((IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider)))?.ToolDocument;
            var editorSelection = new EditorSelectionViewModel(settingsFile, toolDocument?.SettingsViews ?? Enumerable.Empty<SettingsView>());
            if (editorSelection.Editors.Count == 0)
            {
                _userInteraction.InformUser(ToolKitApplication.ProductName, "The settings file '" + System.IO.Path.GetFileName(settingsFile.FilePath) +
                    "' can only be edited in a designed editor of its tool. Open the tool that holds a settings view of " + settingsFile.SidSpecification + ".");
                return false;
            }

            // The user chooses only where there is a choice.
            if (editorSelection.Editors.Count > 1 && (!_userInteraction.ShowDialog(editorSelection) || editorSelection.SelectedEditor == null))
            {
                return false;
            }

            var settingsView = (editorSelection.Editors.Count > 1 ? editorSelection.SelectedEditor : editorSelection.Editors[0]).SettingsView;
            if (settingsView == null)
            {
                OpenGenericEditor(settingsFile, titleFactory);
            }
            else
            {
                OpenDesignedEditorInRunMode(toolDocument, settingsView, settingsFile, titleFactory);
            }
            return true;
        }

        /// <summary>
        /// The designed editor of the view in run mode, on the settings file.
        /// </summary>
        private void OpenDesignedEditorInRunMode(ToolDocument toolDocument, SettingsView settingsView, SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
        {
            DesignedSettingsEditorViewModel editor = null;
            editor = new DesignedSettingsEditorViewModel(_userInteraction, toolDocument, settingsView, new ServiceContainer(_serviceProvider), titleFactory,
                (IGapApiService)_serviceProvider.GetService(typeof(IGapApiService)), () => EditorClosed(editor), null, false,
                (pagesViewModel, serviceProvider) => new PageHistoryViewModel(serviceProvider, pagesViewModel),
                (ISettingsActionProvider)_serviceProvider.GetService(typeof(ISettingsActionProvider)));
            _editors.Add(editor);
            var viewFactory = (ISettingsViewFactory)_serviceProvider.GetService(typeof(ISettingsViewFactory));
            ((IWindowView)viewFactory?.GetView(editor, _userInteraction.Owner))?.Show();
            editor.InitializeInRunMode(settingsFile);
        }
    }
}
