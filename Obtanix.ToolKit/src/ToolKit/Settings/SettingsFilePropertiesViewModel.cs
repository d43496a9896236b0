using System.ComponentModel;
using System.IO;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// The properties of a settings file as its header (SettingsHeader) holds them: the SID it
    /// was made for, its settings policy and the user's notes. The notes are edited as a copy;
    /// the file changes only when the properties are applied.
    /// </summary>
    public class SettingsFilePropertiesViewModel : INotifyPropertyChanged
    {
        private readonly SettingsFile _settingsFile;
        private string _notes;
        private bool? _dialogResult;

        public SettingsFilePropertiesViewModel(SettingsFile settingsFile)
        {
            _settingsFile = settingsFile;
            FilePath = settingsFile.FilePath;
            SidSpecification = settingsFile.SidSpecification;
            SidIdentifier = settingsFile.SidIdentifier?.ToString();
            ApplicationDescription = settingsFile.ApplicationDescription;
            SettingsCount = settingsFile.Count;
            IsPartial = settingsFile.IsPartial;
            StrictSpecificationCompatibility = settingsFile.StrictSpecificationCompatibility;
            PartialSettingsCreationAllowed = settingsFile.PartialSettingsCreationAllowed;
            _notes = settingsFile.Notes ?? string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The file's path; empty for a file not saved yet.
        /// </summary>
        public string FilePath { get; }

        public string FileName => string.IsNullOrEmpty(FilePath) ? string.Empty : Path.GetFileName(FilePath);

        public string SidSpecification { get; }

        public string SidIdentifier { get; }

        public string ApplicationDescription { get; }

        public int SettingsCount { get; }

        /// <summary>
        /// A partial file holds some of the SID's settings only.
        /// </summary>
        public bool IsPartial { get; }

        /// <summary>
        /// The file is edited only in a designed editor, which checks the values' constraints.
        /// </summary>
        public bool StrictSpecificationCompatibility { get; }

        public PartialSettingsAllowed PartialSettingsCreationAllowed { get; }

        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                SignalPropertyChanged(nameof(Notes));
            }
        }

        /// <summary>
        /// True once the properties are applied; the dialog closes then.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            private set
            {
                _dialogResult = value;
                SignalPropertyChanged(nameof(DialogResult));
            }
        }

        /// <summary>
        /// Writes changed notes to the file (a change of the file, saved with it).
        /// </summary>
        public void Apply()
        {
            string notes = Notes ?? string.Empty;
            if (notes != (_settingsFile.Notes ?? string.Empty))
            {
                _settingsFile.Notes = notes;
            }
            DialogResult = true;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
