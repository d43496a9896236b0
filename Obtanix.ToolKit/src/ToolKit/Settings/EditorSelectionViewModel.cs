using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Chooses the editor of a settings file: the generic editor (the settings by their name
    /// spaces), or the designed editor of one of the open tool's settings views made for the
    /// file's SID specification. A file whose SID requires strict specification compatibility is
    /// edited only in a designed editor, which checks the values' constraints.
    /// </summary>
    public class EditorSelectionViewModel : INotifyPropertyChanged
    {
        private EditorChoice _selectedEditor;
        private bool? _dialogResult;

        /// <param name="settingsFile">The file to edit.</param>
        /// <param name="settingsViews">The settings views of the open tool; those of another SID
        /// specification are not offered.</param>
        public EditorSelectionViewModel(SettingsFile settingsFile, IEnumerable<SettingsView> settingsViews)
        {
            Message = "Select the editor of the settings file '" + Path.GetFileName(settingsFile.FilePath) + "'.";
            var editors = new List<EditorChoice>();
            if (!settingsFile.StrictSpecificationCompatibility)
            {
                editors.Add(new EditorChoice("Generic Editor", null));
            }
            editors.AddRange(settingsViews
                .Where(view => view.ToolDeviceToSidSpecificationsMaps.Any(map => map.SidSpecifications.Contains(settingsFile.SidSpecification)))
                .Select(view => new EditorChoice(view.Name.ToString(), view)));
            Editors = editors;
            // A designed editor of the file's SID is the likelier choice where the tool has one.
            _selectedEditor = editors.LastOrDefault();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Message { get; }

        /// <summary>
        /// The editors the file can be edited in; none when it needs a designed editor the tool
        /// does not have.
        /// </summary>
        public IList<EditorChoice> Editors { get; }

        public EditorChoice SelectedEditor
        {
            get { return _selectedEditor; }
            set
            {
                _selectedEditor = value;
                SignalPropertyChanged(nameof(SelectedEditor));
            }
        }

        /// <summary>
        /// True once an editor is chosen; the dialog closes then.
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

        public bool CanSelect()
        {
            return SelectedEditor != null;
        }

        public void Select()
        {
            if (CanSelect())
            {
                DialogResult = true;
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// An editor offered: the generic editor when SettingsView is null, else the designed
        /// editor of the settings view.
        /// </summary>
        public class EditorChoice
        {
            public EditorChoice(string name, SettingsView settingsView)
            {
                Name = name;
                SettingsView = settingsView;
            }

            public string Name { get; }

            public SettingsView SettingsView { get; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
