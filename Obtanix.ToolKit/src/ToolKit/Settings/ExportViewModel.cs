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
    /// Exports a settings file to an HTML report: a table with a column per name space level, or
    /// the settings under their name spaces as an indented tree. What the report holds is the
    /// editor's (the export action it is given); the file and the layout are chosen here.
    /// </summary>
    public class ExportViewModel : INotifyPropertyChanged
    {
        private readonly SettingsFile _settingsFile;
        private readonly Action<SettingsFile, IExportFormatter> _export;
        private IUserInteraction _userInteraction;
        private string _fileName;
        private bool _isHierarchical;
        private bool? _dialogResult;

        /// <param name="settingsFile">The file exported.</param>
        /// <param name="export">Writes the report of the file through the formatter, and closes it.</param>
        public ExportViewModel(SettingsFile settingsFile, Action<SettingsFile, IExportFormatter> export)
        {
            _settingsFile = settingsFile;
            _export = export;
            _fileName = string.IsNullOrEmpty(settingsFile.FilePath) ? null : Path.ChangeExtension(settingsFile.FilePath, ".htm");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The report file; beside the settings file by default.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                SignalPropertyChanged(nameof(FileName));
            }
        }

        /// <summary>
        /// The settings as a name space tree; else (the default) as a table.
        /// </summary>
        public bool IsHierarchical
        {
            get { return _isHierarchical; }
            set
            {
                _isHierarchical = value;
                SignalPropertyChanged(nameof(IsHierarchical));
                SignalPropertyChanged(nameof(IsTabular));
            }
        }

        public bool IsTabular
        {
            get { return !_isHierarchical; }
            set { IsHierarchical = !value; }
        }

        /// <summary>
        /// True once the report is written; the dialog closes then.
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

        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }

        public void Browse()
        {
            if (_userInteraction.PromptToSaveHTMLFile(out string fileName, Path.GetFileNameWithoutExtension(FileName ?? _settingsFile.FilePath ?? string.Empty)))
            {
                FileName = fileName;
            }
        }

        public bool CanExport()
        {
            return !string.IsNullOrWhiteSpace(FileName);
        }

        /// <summary>
        /// Writes the report; a file that cannot be written is reported and the dialog stays open.
        /// </summary>
        public void Export()
        {
            if (!CanExport())
            {
                return;
            }

            try
            {
                IExportFormatter formatter;
                if (IsHierarchical)
                {
                    formatter = new HtmlHierarchichalSettingsFormatter(FileName);
                }
                else
                {
                    int nameSpaceLevels = _settingsFile.SortedSettings.Select(setting => setting.Name.Count - 1).DefaultIfEmpty(0).Max();
                    formatter = new HtmlTabularSettingsFormatter(FileName, nameSpaceLevels);
                }
                _export(_settingsFile, formatter);
                DialogResult = true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException
                || exception is NotSupportedException)
            {
                _userInteraction?.DisplayError(ToolKitApplication.ProductName, "Cannot export to the file '" + Path.GetFileName(FileName) + "':\n\n" + exception.Message);
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
