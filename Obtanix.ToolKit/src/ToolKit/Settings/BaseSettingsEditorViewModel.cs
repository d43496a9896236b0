using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataExporter;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// What every settings editor does with its settings file: the title and notes, the write
    /// limits of the value being edited, saving (to the file's path, or to a path the user
    /// picks), exporting to an HTML report, and closing after asking to save changes. The
    /// editors say what their report holds.
    /// </summary>
    public abstract partial class BaseSettingsEditorViewModel : INotifyPropertyChanged, IServiceProvider, IWriteConstraintChangeService, IDisposable
    {
        private const string SaveChangesQuestion = "Do you want to save changes to the settings file?";

        private readonly SettingsEditorTitleFactory _titleFactory;
        private readonly Action _onClose;
        private readonly IServiceProvider _serviceProvider;
        private string _notesText;
        private string _writeConstraint;

        protected BaseSettingsEditorViewModel(IUserInteraction userInteraction, SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory,
            Action onClose, ISynchronizeInvoke synchronizingObject, IServiceProvider serviceProvider)
        {
            UserInteraction = userInteraction;
            SettingsFile = settingsFile;
            _titleFactory = titleFactory;
            _onClose = onClose;
            SynchronizingObject = synchronizingObject;
            _serviceProvider = serviceProvider;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IUserInteraction UserInteraction { get; }

        public SettingsFile SettingsFile { get; protected set; }

        public ISynchronizeInvoke SynchronizingObject { get; }

        public string EditorTitle => _titleFactory.Title;

        /// <summary>
        /// The notes of the settings file; an edit goes to the file (and counts as a change).
        /// </summary>
        public string NotesText
        {
            get => _notesText;
            set
            {
                _notesText = value;
                if (SettingsFile != null && SettingsFile.Notes != value)
                {
                    SettingsFile.Notes = value;
                }
                SignalPropertyChanged(nameof(NotesText));
            }
        }

        /// <summary>
        /// The write limits of the value being edited (e.g. its range); empty when none.
        /// </summary>
        public string WriteConstraint => _writeConstraint;

        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            _writeConstraint = displayableWriteConstraint;
            SignalPropertyChanged(nameof(WriteConstraint));
        }

        public virtual object GetService(Type serviceType)
        {
            return _serviceProvider?.GetService(serviceType);
        }

        /// <summary>
        /// Writes the editor's report of the settings file through the formatter, and closes it.
        /// </summary>
        public abstract void Export(SettingsFile settingsFile, IExportFormatter formatter);

        /// <summary>
        /// Exports the settings file to an HTML file the user picks, as a table or as a name space
        /// tree (ExportViewModel); false when the user cancels.
        /// </summary>
        public bool Export()
        {
            return UserInteraction.ShowDialog(new ExportViewModel(SettingsFile, Export));
        }

        /// <summary>
        /// Saves to the file's path; a file never saved is saved as a file the user picks.
        /// </summary>
        public bool Save()
        {
            return string.IsNullOrEmpty(SettingsFile.FilePath) ? SaveAs() : SaveTo(SettingsFile.FilePath);
        }

        /// <summary>
        /// Saves to a file the user picks, which the editor then keeps; false when cancelled or
        /// failed.
        /// </summary>
        public bool SaveAs()
        {
            string filePath = UserInteraction.PromptForSaveSettingsFileName(SettingsFile.FilePath);
            return filePath != null && SaveTo(filePath);
        }

        /// <summary>
        /// Closes the editor once changes are saved or given up; false when the user cancels or
        /// the save fails. A designed editor opened for designing has no settings file to save.
        /// </summary>
        public bool Close()
        {
            if (SettingsFile != null && SettingsFile.HasChanged)
            {
                var answer = UserInteraction.AskUserYesNoCancel(ToolKitApplication.ProductName, SaveChangesQuestion);
                if (answer == UserSelection.Cancel || (answer == UserSelection.Yes && !Save()))
                {
                    return false;
                }
            }

            _onClose?.Invoke();
            return true;
        }

        public virtual void Dispose()
        {
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool SaveTo(string filePath)
        {
            if (File.Exists(filePath) && (File.GetAttributes(filePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                UserInteraction.WarnUser(ToolKitApplication.ProductName, "Cannot save the file '" + Path.GetFileName(filePath) +
                    "'. The file exists and is marked Read-only. Save the file with a different file name or to another location.");
                return false;
            }

            bool saved = false;
            SettingsFile.FilePath = filePath;
            SettingsFile.Save(() => saved = true, failure =>
                UserInteraction.DisplayError(ToolKitApplication.ProductName, "Cannot save the file '" + Path.GetFileName(filePath) + "': \n\n" + failure));
            SignalPropertyChanged(nameof(EditorTitle));
            if (saved)
            {
                _onSaved?.Invoke(filePath);
            }
            return saved;
        }
    }
}
