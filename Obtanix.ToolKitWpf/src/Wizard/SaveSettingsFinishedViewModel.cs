/*
 * Holds the bindable state of a finishing wizard page: a resource key for an image, message text,
 * and two flags about opening the settings file once the page closes. Each setter stores its value
 * and raises PropertyChanged with the property's name so bindings refresh. No setter checks for a
 * changed value, so assigning the same value still raises the event.
 */
using System.ComponentModel;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// View model for the save settings finished wizard page
    /// </summary>
    internal class SaveSettingsFinishedViewModel : INotifyPropertyChanged
    {

        #region Properties

        /// <summary>
        /// Stores only the key string; no resource lookup happens in this class.
        /// </summary>
        public string MessageImageResourceKey
        {
            get => _messageImageResourceKey;
            set
            {
                _messageImageResourceKey = value;
                SignalPropertyChanged(nameof(MessageImageResourceKey));
            }
        }

        public string MessageText
        {
            get => _messageText;
            set
            {
                _messageText = value;
                SignalPropertyChanged(nameof(MessageText));
            }
        }

        /// <summary>
        /// Gets or Sets whether the SetttingsFile can be opened after the save as is closed.
        /// </summary>
        /// <remark>This is meant to be associated with a checkbox in the view</remark>
        public bool AllowOpeningOfSettingsFileAfterClosing
        {
            get => _allowOpeningOfSettingsFileAfterClosing;
            set
            {
                _allowOpeningOfSettingsFileAfterClosing = value;
                SignalPropertyChanged(nameof(AllowOpeningOfSettingsFileAfterClosing));
            }
        }

        /// <summary>
        /// Setting this does not consult AllowOpeningOfSettingsFileAfterClosing, so it can be true
        /// while that flag is false.
        /// </summary>
        public bool OpenSettingsFileAfterClosing
        {
            get => _openSettingsFileAfterClosing;
            set
            {
                _openSettingsFileAfterClosing = value;
                SignalPropertyChanged(nameof(OpenSettingsFileAfterClosing));
            }
        }

        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No event is raised while nothing is subscribed.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Events

        #region Memebers

        private string _messageImageResourceKey;

        private string _messageText;

        private bool _allowOpeningOfSettingsFileAfterClosing;

        private bool _openSettingsFileAfterClosing;

        #endregion
    }
}
