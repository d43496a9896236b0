using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Mru;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKitWpf.Dialogs;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// Holds the open tool document: creates, opens, saves and closes tools, opens settings files
    /// and data logs, and keeps the recently used file lists. Registered as the application's
    /// IToolDocumentProvider.
    /// </summary>
    public class FileManagementService : IToolDocumentProvider
    {
        private const string ToolFileExtension = ".wtool";
        private const string SealedToolFileExtension = ".wstool";
        private const string ProjectFileExtension = ".wprj";
        private static readonly string[] SettingsFileExtensions = { ".wset", ".tc" };
        private static readonly string[] DataLogFileExtensions = { ".wlog", ".log", ".wdlop", ".csv", ".tmd" };

        private readonly string _productName;
        private readonly Action<ISidDocumentProvider> _sidDocumentProviderOpened;
        private readonly Action<ToolDocument> _toolDocumentClosedAction;
        private readonly IUserInteraction _userInteraction;
        private readonly IServiceContainer _serviceContainer;
        private readonly ITelemetry _telemetry;
        private readonly OptionsStoreInitializer _optionsStoreInitializer;
        private SealedToolDocument _sealedToolDocument;
        private ToolDocument _toolDocument;

        /// <param name="productName">Caption of the messages shown.</param>
        /// <param name="sidDocumentProviderOpened">Told the SID provider a sealed tool brings.</param>
        /// <param name="toolDocumentClosedAction">Told each tool that has been closed.</param>
        /// <param name="userInteraction">The main window's user interaction.</param>
        /// <param name="serviceContainer">The application's services.</param>
        /// <param name="telemetry">Usage reporting.</param>
        /// <param name="optionsStoreInitializer">Loads the user and developer options of a tool file.</param>
        /// <param name="dataLogMruViewModel">The recently used data log files.</param>
        public FileManagementService(string productName, Action<ISidDocumentProvider> sidDocumentProviderOpened,
            Action<ToolDocument> toolDocumentClosedAction, IUserInteraction userInteraction, IServiceContainer serviceContainer,
            ITelemetry telemetry, OptionsStoreInitializer optionsStoreInitializer, MruMenuViewModel<FileMruItem> dataLogMruViewModel)
        {
            _productName = productName;
            _sidDocumentProviderOpened = sidDocumentProviderOpened;
            _toolDocumentClosedAction = toolDocumentClosedAction;
            _userInteraction = userInteraction;
            _serviceContainer = serviceContainer;
            _telemetry = telemetry;
            _optionsStoreInitializer = optionsStoreInitializer;
            DataLogMruViewModel = dataLogMruViewModel;
            ToolMruViewModel = new MruMenuViewModel<ToolFileMruItem>(WpfApplicationProperties.Singleton.ToolMRUList, WpfApplicationProperties.Singleton.ToolMruCount, serviceContainer);
            SettingsMruViewModel = new MruMenuViewModel<SettingsFileMruItem>(WpfApplicationProperties.Singleton.SettingsMRUList, WpfApplicationProperties.Singleton.SettingsMruCount, serviceContainer);

            // The pages, the ribbon and the quick tool service find the open tool through this
            // registration.
            _serviceContainer.AddService(typeof(IToolDocumentProvider), this);
        }

        #region IToolDocumentProvider

        /// <summary>
        /// The open tool; null while none is. It is also the application's layout version
        /// service, which the page and control view models read.
        /// </summary>
        public ToolDocument ToolDocument
        {
            get { return _toolDocument; }
            private set
            {
                _toolDocument = value;
                _serviceContainer.RemoveService(typeof(ILayoutVersionProvider));
                if (value != null)
                {
                    _serviceContainer.AddService(typeof(ILayoutVersionProvider), value);
                }
            }
        }

        /// <summary>
        /// A new (custom or quick) tool was created.
        /// </summary>
        public event Action NewToolDocumentOpened;

        /// <summary>
        /// A tool file was opened.
        /// </summary>
        public event Action ToolDocumentOpened;

        /// <summary>
        /// The tool was closed; ToolDocument is null by then.
        /// </summary>
        public event Action<ToolDocument> ToolDocumentClosed;

        #endregion

        /// <summary>
        /// The tool is about to be closed; ToolDocument still holds it.
        /// </summary>
        public event Action<ToolDocument> ToolDocumentClosing;

        /// <summary>
        /// Opening a tool file failed; no tool is open.
        /// </summary>
        public event Action ToolOpeningFailed;

        /// <summary>
        /// The ToolKit API asked for a quick tool of the device it connects to (no tool is open):
        /// the device is connected, and NewQuickTool(sidDocument) makes the quick tool of its SID.
        /// </summary>
        public event Action QuickToolDeviceConnectionRequested;

        public MruMenuViewModel<ToolFileMruItem> ToolMruViewModel { get; }

        public MruMenuViewModel<SettingsFileMruItem> SettingsMruViewModel { get; }

        public MruMenuViewModel<FileMruItem> DataLogMruViewModel { get; }

        /// <summary>
        /// True when the open tool came from a sealed tool file, which cannot be saved.
        /// </summary>
        public bool IsSealedToolOpen => _sealedToolDocument != null;

        #region Opening

        /// <summary>
        /// Opens a tool, settings or data log file by its extension, e.g. from the command line, a
        /// second instance or the recently used list.
        /// </summary>
        public void OpenFile(string fileName)
        {
            string extension = Path.GetExtension(fileName) ?? string.Empty;
            if (IsExtension(extension, ToolFileExtension, SealedToolFileExtension, ProjectFileExtension))
            {
                OpenToolDocument(fileName);
            }
            else if (IsExtension(extension, SettingsFileExtensions))
            {
                OpenSettingsFile(fileName);
            }
            else if (IsExtension(extension, DataLogFileExtensions))
            {
                OpenDataLogView(new[] { fileName }, DataLogFileOpenAction.OpenMerged);
            }
            else
            {
                Trace.WriteLine("OpenFile() called with unsupported file type: " + fileName + ".");
            }
        }

        /// <summary>
        /// Asks for a tool, settings or data log file and opens it.
        /// </summary>
        public void OpenFile()
        {
            if (((WpfUserInteraction)_userInteraction).PromptForToolOrSettingsOrDataLogFile(out string fileName, WpfApplicationProperties.Singleton.ToolDocumentFileDirectory))
            {
                OpenFile(fileName);
            }
        }

        /// <summary>
        /// Asks for a tool file and opens it.
        /// </summary>
        public void OpenTool()
        {
            if (((WpfUserInteraction)_userInteraction).PromptForToolFile(out string fileName, WpfApplicationProperties.Singleton.ToolDocumentFileDirectory))
            {
                OpenToolDocument(fileName);
            }
        }

        /// <summary>
        /// Closes the open tool (asking to save it) and opens the tool file: a sealed tool when the
        /// file is one, else a plain tool. A file that cannot be read is reported and leaves no
        /// tool open.
        /// </summary>
        public bool OpenToolDocument(string fileName)
        {
            if (!CloseTool(true))
            {
                return false;
            }

            Trace.WriteLine("Opening tool:  " + fileName);
            _userInteraction.Wait();
            try
            {
                string toolName = Path.GetFileNameWithoutExtension(fileName);
                ToolDocument toolDocument;
                try
                {
                    _sealedToolDocument = SealedToolDocument.Open(fileName, toolName, new Obtanix.ToolKit.LegacyUISerialization.LegacyUIDeserializer(), _serviceContainer);
                    toolDocument = _sealedToolDocument.ToolDocument;
                    // A sealed tool brings its own SID files.
                    _sidDocumentProviderOpened(_sealedToolDocument);
                }
                catch (ArgumentException)
                {
                    // Not a sealed tool: read it as a plain tool file.
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        toolDocument = ToolDocument.Open(stream, toolName, new Obtanix.ToolKit.LegacyUISerialization.LegacyUIDeserializer(), _serviceContainer);
                    }
                }

                toolDocument.FileName = fileName;
                ToolDocument = toolDocument;

                // Localized texts of the tool are read from the folder beside the file.
                LocalizationProvider.ResourcesFolder = new DirectoryInfo(fileName + ".Resources");
                LocalizationProvider.UpdateResourceSet();

                _optionsStoreInitializer.Initialize(fileName);
                WpfApplicationProperties.Singleton.ToolDocumentFileDirectory = Path.GetDirectoryName(fileName);
                ToolMruViewModel.AddFile(fileName);
                _telemetry.ToolOpened(toolDocument);
            }
            catch (Exception exception)
            {
                Trace.WriteLine(string.Format("Unable to open tool {0} : {1}", fileName, exception));
                ToolDocument = null;
                if (_sealedToolDocument != null)
                {
                    // The sealed tool's SIDs make way for the default ones again.
                    _sealedToolDocument.Dispose();
                    _sealedToolDocument = null;
                    _toolDocumentClosedAction(null);
                }

                ToolOpeningFailed?.Invoke();
                _userInteraction.InformUser(_productName, "Unable to open file. " + exception.Message);
                return false;
            }
            finally
            {
                _userInteraction.StopWaiting();
            }

            ToolDocumentOpened?.Invoke();
            PromptForLanguageSelection();
            return true;
        }

        /// <summary>
        /// The first time a tool with resource files in several languages opens, the user is
        /// asked which language to show tools in; the choice is kept for later starts. The user
        /// is asked once, also when the question is dismissed.
        /// </summary>
        private void PromptForLanguageSelection()
        {
            if (!LocalizationProvider.ResourceLocalesAvailable || WpfApplicationProperties.Singleton.UserPromptedToSetCurrentCulture)
            {
                return;
            }

            var languageSelection = new LanguageSelectionViewModel();
            if (_userInteraction.ShowDialog(languageSelection))
            {
                languageSelection.AssignSelectedLanguage();
                WpfApplicationProperties.Singleton.CurrentCulture = LocalizationProvider.CurrentCulture;
            }
            WpfApplicationProperties.Singleton.UserPromptedToSetCurrentCulture = true;
        }

        /// <summary>
        /// Closes the open tool (asking to save it) and creates a custom tool for a SID the user
        /// selects.
        /// </summary>
        public void NewTool()
        {
            if (!CanCreateTool())
            {
                return;
            }

            CreateNewTool(false, "Select the Service Interface Definition (SID) Specification to associate with the tool.");
        }

        /// <summary>
        /// Custom tools are made under a developer licence.
        /// </summary>
        public bool CanCreateTool()
        {
            return ((ILicenseProvider)_serviceContainer.GetService(typeof(ILicenseProvider))).IsDeveloperLicenseAuthorized;
        }

        /// <summary>
        /// Closes the open tool (asking to save it) and creates a quick tool for a SID the user
        /// selects; asked for by the ToolKit API, for the SID of the device it connects to.
        /// </summary>
        public void NewQuickTool()
        {
            if (ExternalApi != null && ExternalApi.IsQuickToolRequestOriginatedFrom)
            {
                if (CloseTool(true) && QuickToolDeviceConnectionRequested != null)
                {
                    QuickToolDeviceConnectionRequested();
                }
                else
                {
                    ExternalApi.QuickToolOpeningFailed();
                }

                return;
            }

            CreateNewTool(true, "Select the Service Interface Definition (SID) Specification to associate with the quick tool.");
        }

        /// <summary>
        /// Closes the open tool (asking to save it) and creates a quick tool for the SID.
        /// </summary>
        public void NewQuickTool(ISidDocument sidDocument)
        {
            CreateNewTool(true, null, sidDocument);
        }

        private void CreateNewTool(bool isQuickTool, string message, ISidDocument sidDocument = null)
        {
            if (!CloseTool(true))
            {
                QuickToolOpeningFailed(isQuickTool);
                return;
            }

            sidDocument = sidDocument ?? SelectSidDocument(message);
            if (sidDocument == null)
            {
                return;
            }

            Trace.WriteLine(isQuickTool ? "Creating a new quick tool." : "Creating a new tool.");
            try
            {
                var quickToolService = _serviceContainer.GetService(typeof(QuickToolService)) as QuickToolService;
                ToolDocument = isQuickTool && quickToolService != null
                    ? quickToolService.CreateToolDocument(sidDocument)
                    : new ToolDocument(sidDocument, _serviceContainer, isQuickTool);
                _optionsStoreInitializer.ResetOptions();
            }
            catch (Exception exception)
            {
                Trace.WriteLine(string.Format("Unable to create tool: {0}", exception));
                ToolDocument = null;
                ToolOpeningFailed?.Invoke();
                QuickToolOpeningFailed(isQuickTool);
                _userInteraction.InformUser(_productName, "Unable to create tool: " + exception.Message);
                return;
            }

            if (isQuickTool)
            {
                _telemetry.NewQuickToolCreated();
            }
            else
            {
                _telemetry.NewToolCreated();
            }

            NewToolDocumentOpened?.Invoke();
        }

        private ISidDocument SelectSidDocument(string message)
        {
            SidSpecSelectorViewModel sidSpecSelector = null;
            try
            {
                sidSpecSelector = new SidSpecSelectorViewModel(_serviceContainer) { Message = message };
                if (!_userInteraction.ShowDialog(sidSpecSelector))
                {
                    return null;
                }

                return sidSpecSelector.SidDocument;
            }
            catch (FormatException exception)
            {
                Trace.WriteLine("Unable to open SID file: " + exception);
                _userInteraction.InformUser(_productName, "Error: unable to open SID file. Check the diagnostics log for more information.");
                return null;
            }
            finally
            {
                sidSpecSelector?.Dispose();
            }
        }

        /// <summary>
        /// Opens the settings file in the settings editor chosen for it: the generic editor, or a
        /// designed editor of the open tool made for the file's SID.
        /// </summary>
        public async void OpenSettingsFile(string fileName)
        {
            var settingsManagerService = (ISettingsManagerService)_serviceContainer.GetService(typeof(ISettingsManagerService));
            var settingsFile = await settingsManagerService.OpenSettingsFileAsync(_userInteraction, fileName);
            if (settingsFile == null)
            {
                return;
            }

            UpdateSettingsMruMenu(fileName);
            if (!settingsManagerService.EditSettingsFile(settingsFile, SettingsEditorTitleFactory.CreatedFromFile(settingsFile)))
            {
                settingsFile.Dispose();
            }
        }

        /// <summary>
        /// Opens the data log files in a data log window, merged into one source or overlaid.
        /// </summary>
        public async void OpenDataLogView(string[] fileNames, DataLogFileOpenAction openAction)
        {
            var dataLogViewModel = new DataLogViewModel(AddDataLogFile, DataLogMruViewModel, _userInteraction, _serviceContainer);
            if (!await dataLogViewModel.TryReadFilesAsync(fileNames, openAction))
            {
                dataLogViewModel.Dispose();
                return;
            }

            var dataLogView = new DataLogView { DataContext = dataLogViewModel };
            dataLogView.Closing += (sender, e) => e.Cancel = !dataLogViewModel.CanClose(null);
            dataLogView.Closed += (sender, e) =>
            {
                dataLogViewModel.Closing(null);
                dataLogViewModel.Dispose();
            };
            dataLogView.Show();
        }

        #endregion

        #region Saving and closing

        /// <summary>
        /// A sealed tool is never saved; a custom tool is saved under a developer licence, a quick
        /// tool also under an advanced one.
        /// </summary>
        public bool CanSaveTool()
        {
            if (ToolDocument == null || IsSealedToolOpen)
            {
                return false;
            }

            var licenseProvider = (ILicenseProvider)_serviceContainer.GetService(typeof(ILicenseProvider));
            return licenseProvider.IsDeveloperLicenseAuthorized || (licenseProvider.IsAdvancedLicenseAuthorized && ToolDocument.IsQuickTool);
        }

        /// <summary>
        /// Saves the tool to its file; a new tool and a project file go through Save As, so a
        /// project file is never overwritten.
        /// </summary>
        public bool SaveTool()
        {
            if (!CanSaveTool())
            {
                return false;
            }

            if (ToolDocument.FileName == null || ToolDocument.FileName.EndsWith(ProjectFileExtension))
            {
                return SaveToolAs();
            }

            return SaveToolDocument(ToolDocument.FileName);
        }

        /// <summary>
        /// Asks for a file name and saves the tool there; a project file is offered under the tool
        /// file name.
        /// </summary>
        public bool SaveToolAs()
        {
            if (!CanSaveTool())
            {
                return false;
            }

            string initialFileName = ToolDocument.FileName == null
                ? null
                : Path.ChangeExtension(ToolDocument.FileName, ToolFileExtension);
            if (!_userInteraction.PromptToSaveFileName(out string fileName, initialFileName, WpfApplicationProperties.Singleton.ToolDocumentFileDirectory,
                    "Tools (*.wtool)|*.wtool", "Save", ToolFileExtension))
            {
                return false;
            }

            if (!SaveToolDocument(fileName))
            {
                return false;
            }

            ToolDocument.FileName = fileName;
            WpfApplicationProperties.Singleton.ToolDocumentFileDirectory = Path.GetDirectoryName(fileName);
            ToolMruViewModel.AddFile(fileName);
            return true;
        }

        private bool SaveToolDocument(string fileName)
        {
            if (File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                _userInteraction.InformUser(_productName, "Cannot save the file '" + Path.GetFileName(fileName) + "'. The file exists and is " +
                    "marked Read-only. Save the file with a different file name or to another location.");
                return false;
            }

            Trace.WriteLine("Saving tool:  " + fileName);
            _userInteraction.Wait();
            try
            {
                // The tool is written beside the file first, so a failed save leaves the file as
                // it was.
                string temporaryFileName = fileName + ".tmp";
                using (var stream = new FileStream(temporaryFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    ToolDocument.SaveTo(fileName, stream);
                }

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                File.Move(temporaryFileName, fileName);
                return true;
            }
            catch (Exception exception)
            {
                Trace.WriteLine(string.Format("Unable to save tool {0} : {1}", fileName, exception));
                _userInteraction.DisplayError(_productName, "Error saving the file '" + Path.GetFileName(fileName) + "':\n\n" + exception.Message);
                return false;
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Closes the open tool; with promptToSave a changed tool is offered for saving first, and
        /// Cancel (or a cancelled save) keeps it open. True when no tool is open afterwards.
        /// </summary>
        public bool CloseTool(bool promptToSave)
        {
            var toolDocument = ToolDocument;
            if (toolDocument == null)
            {
                return true;
            }

            if (promptToSave && toolDocument.HasChanged && CanSaveTool())
            {
                var selection = _userInteraction.AskUserYesNoCancel(_productName, "Do you want to save changes to the current tool?");
                if (selection == UserSelection.Cancel)
                {
                    return false;
                }

                if (selection == UserSelection.Yes && !SaveTool())
                {
                    return false;
                }
            }

            Trace.WriteLine("Closing tool:  " + toolDocument.FileName);
            SaveToolOptions(toolDocument.FileName);
            ToolDocumentClosing?.Invoke(toolDocument);

            ToolDocument = null;
            toolDocument.Dispose();
            if (_sealedToolDocument != null)
            {
                _sealedToolDocument.Dispose();
                _sealedToolDocument = null;
            }

            LocalizationProvider.Clear();
            _telemetry.ToolClosed(toolDocument);
            _toolDocumentClosedAction(toolDocument);
            ToolDocumentClosed?.Invoke(toolDocument);
            // A quick tool the ToolKit API replaces is not reported: the API would drop its clients,
            // the one waiting for the new quick tool included.
            if (toolDocument.IsQuickTool && ExternalApi?.IsQuickToolRequestOriginatedFrom == false)
            {
                ExternalApi.QuickToolClosed();
            }

            return true;
        }

        /// <summary>
        /// The ToolKit API, which outside programs use; null when the application has none.
        /// </summary>
        private ToolKitApi.ToolKitApi ExternalApi => (ToolKitApi.ToolKitApi)_serviceContainer.GetService(typeof(ToolKitApi.ToolKitApi));

        private void QuickToolOpeningFailed(bool isQuickTool)
        {
            if (isQuickTool && ExternalApi != null && ExternalApi.IsQuickToolRequestOriginatedFrom)
            {
                ExternalApi.QuickToolOpeningFailed();
            }
        }

        /// <summary>
        /// The user's and the developer's options of the tool (trend charts, networks, design
        /// tools window) are written beside its file as it closes; a tool never saved has no file
        /// to keep them beside. A failed write is reported, and the tool still closes.
        /// </summary>
        private void SaveToolOptions(string fileName)
        {
            if (fileName == null)
            {
                return;
            }

            try
            {
                UserOptionsStore.Singleton.SaveOptionsToFile(fileName);
                DeveloperOptionsStore.Singleton.SaveOptionsToFile(fileName);
            }
            catch (Exception exception)
            {
                Trace.WriteLine(string.Format("Unable to save the options of tool {0} : {1}", fileName, exception));
                _userInteraction.DisplayError(_productName, "Error saving the options of the tool '" + Path.GetFileName(fileName) + "':\n\n" + exception.Message);
            }
        }

        #endregion

        #region Recently used files

        /// <summary>
        /// Puts the settings file first in the recently used settings files.
        /// </summary>
        public void UpdateSettingsMruMenu(string settingsFileName)
        {
            SettingsMruViewModel.AddFile(settingsFileName);
        }

        private void AddDataLogFile(string dataLogFileName)
        {
            DataLogMruViewModel.AddFile(dataLogFileName);
        }

        #endregion

        private static bool IsExtension(string extension, params string[] extensions)
        {
            return extensions.Any(candidate => string.Equals(candidate, extension, StringComparison.OrdinalIgnoreCase));
        }
    }
}
