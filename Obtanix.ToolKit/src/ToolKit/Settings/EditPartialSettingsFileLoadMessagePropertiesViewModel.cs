/*
 * Keeps an editable copy of a settings file's load-message options for a view. The constructor
 * copies the file's message and warning flag into three bound properties, and each setter raises
 * PropertyChanged. EditPartialSettingsMessageProperties writes the edited values back to the file.
 * This class does not touch the settings file before that call.
 */
using System.ComponentModel;

namespace Obtanix.ToolKit.Settings
{
    public class EditPartialSettingsFileLoadMessagePropertiesViewModel : INotifyPropertyChanged
    {
        #region Private Fields

        private bool _showMessageOnLoad;
        private bool _showWarningIcon;
        private string _messageText;
        /// <summary>
        /// The file whose LoadMessage and ShowLoadMessageAsWarning are read once at construction
        /// and written back only by EditPartialSettingsMessageProperties.
        /// </summary>
        private readonly Obtanix.Settings.SettingsFile _settingsFile;

        #endregion //Private Fields

        #region Public Properties

        public bool ShowMessageOnLoad
        {
            get { return _showMessageOnLoad; }
            set { _showMessageOnLoad = value; SignalPropertyChanged("ShowMessageOnLoad"); }
        }

        public bool ShowWarningIcon
        {
            get { return _showWarningIcon; }
            set { _showWarningIcon = value; SignalPropertyChanged("ShowWarningIcon"); }
        }

        public string MessageText
        {
            get { return _messageText; }
            set { _messageText = value; SignalPropertyChanged("MessageText"); }
        }

        #endregion //Public Properties

        #region Constructor

        /// <summary>
        /// Constructor initializes the local variables that store the editable load message properties of a settings file
        /// </summary>
        /// <param name="settingsFile">Settings file being edited by this VM instance</param>
        public EditPartialSettingsFileLoadMessagePropertiesViewModel(Obtanix.Settings.SettingsFile settingsFile)
        {
            _settingsFile = settingsFile;

            // Values go through the property setters, so PropertyChanged is raised here too,
            // though no handler can be attached yet at this point.
            InitializeProperties();
        }

        #endregion //Constructor

        #region Event

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion 

        #region UI Action Methods

        public bool EditPartialSettingsMessageProperties()
        {
            // Turning off ShowMessageOnLoad discards the typed text. For example,
            // ShowMessageOnLoad false with MessageText "Check wiring" stores an empty LoadMessage,
            // so the next load shows the checkbox off and an empty text box.
            _settingsFile.LoadMessage = (ShowMessageOnLoad ? MessageText : string.Empty);
            _settingsFile.ShowLoadMessageAsWarning = ShowWarningIcon;

            // Returns true on every call; no validation is performed.
            return true;
        }

        #endregion //UI Action Methods

        #region Private Methods

        private void InitializeProperties()
        {
            // A whitespace-only message such as "   " is treated as no message: MessageText
            // becomes empty and ShowMessageOnLoad becomes false.
            MessageText = string.IsNullOrWhiteSpace(_settingsFile.LoadMessage) ? string.Empty : _settingsFile.LoadMessage;
            ShowMessageOnLoad = !string.IsNullOrWhiteSpace(_settingsFile.LoadMessage);
            ShowWarningIcon = _settingsFile.ShowLoadMessageAsWarning;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event a no-op when nothing has
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion //Private Methods
    }
}
