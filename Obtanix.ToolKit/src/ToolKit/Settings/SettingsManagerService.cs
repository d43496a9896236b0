using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Opens settings files, the editors on them (their views made by the application's
    /// ISettingsViewFactory) and the comparison of two files, and keeps the editors open until
    /// they close.
    /// </summary>
    public partial class SettingsManagerService : ISettingsManagerService
    {
        private readonly IUserInteraction _userInteraction;
        private readonly IServiceProvider _serviceProvider;
        private readonly ISynchronizeInvoke _synchronizer;
        private readonly List<BaseSettingsEditorViewModel> _editors = new List<BaseSettingsEditorViewModel>();

        public SettingsManagerService(IUserInteraction userInteraction, IServiceProvider serviceProvider, ISynchronizeInvoke synchronizer)
        {
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;
            _synchronizer = synchronizer;
        }

        /// <summary>
        /// The editors open now.
        /// </summary>
        public IEnumerable<BaseSettingsEditorViewModel> SettingsEditors => _editors.ToArray();

        public async Task<SettingsFile> OpenSettingsFileAsync(IUserInteraction userInteraction, string fileName)
        {
            var settingsFile = new SettingsFile(fileName);
            userInteraction.Wait();
            try
            {
                await settingsFile.ReadAsync(null);
                return settingsFile;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is InvalidDataException
                || e is SerializationException || e is Newtonsoft.Json.JsonException)
            {
                settingsFile.Dispose();
                userInteraction.DisplayError(ToolKitApplication.ProductName, "Unable to open the settings file '" + Path.GetFileName(fileName) + "': " + e.Message);
                return null;
            }
            finally
            {
                userInteraction.StopWaiting();
            }
        }

        public void OpenGenericEditor(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
        {
            GenericSettingsEditorViewModel editor = null;
            editor = new GenericSettingsEditorViewModel(_userInteraction, settingsFile, titleFactory, () => EditorClosed(editor), _synchronizer, _serviceProvider);
            _editors.Add(editor);
            var viewFactory = (ISettingsViewFactory)_serviceProvider.GetService(typeof(ISettingsViewFactory));
            ((IWindowView)viewFactory.GetView(editor, _userInteraction.Owner)).Show();
        }

        /// <summary>
        /// The differences of the first file (the other file) from the second (the reference):
        /// the values that differ and the settings that only one of them holds.
        /// </summary>
        public SettingsFileDifference BuildSettingsDifferences(SettingsFile file1, SettingsFile file2)
        {
            return new SettingsFileDifference(file2, file1);
        }

        private void EditorClosed(BaseSettingsEditorViewModel editor)
        {
            _editors.Remove(editor);
            editor.Dispose();
        }
    }
}
