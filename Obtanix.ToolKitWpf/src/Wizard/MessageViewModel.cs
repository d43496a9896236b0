/*
 * Backs the wizard's message panel, holding an image resource key, the message text and an
 * optional button. Text, image, button text and visibility raise PropertyChanged so bound views
 * refresh. MessageButtonEnabled instead calls CommandManager.InvalidateRequerySuggested, so WPF
 * commands query CanClickMessageButton again. ClickMessageButton runs ButtonClickEventHandler if
 * one is set and does nothing otherwise.
 */
using System.ComponentModel;
using System;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Wizard
{
    class MessageViewModel : INotifyPropertyChanged
    {
        private string _messageImageResourceKey;
        private string _messageText;
        private string _messageButtonText;
        /// <summary>
        /// The button starts enabled, so CanClickMessageButton returns true until this is cleared.
        /// </summary>
        private bool _messageButtonEnabled = true;
        private bool _isButtonVisible;
        private Action _buttonClickDelegate;

        public string MessageImageResourceKey
        {
            set
            {
                _messageImageResourceKey = value;
                SignalPropertyChanged("MessageImageResourceKey");
            }

            get { return _messageImageResourceKey; }
        }

        public string MessageText
        {
            set
            {
                _messageText = value;
                SignalPropertyChanged("MessageText");
            }
            get { return _messageText; }
        }

        public string MessageButtonText
        {
            private set
            {
                _messageButtonText = value;
                SignalPropertyChanged("MessageButtonText");
            }
            get { return _messageButtonText; }
        }

        /// <summary>
        /// Raises no PropertyChanged. Changing it only makes command bindings ask
        /// CanClickMessageButton again.
        /// </summary>
        public bool MessageButtonEnabled
        {
            set
            {
                _messageButtonEnabled = value;
                CommandManager.InvalidateRequerySuggested();
            }

            get { return _messageButtonEnabled; }
        }

        public bool IsButtonVisible
        {
            private set
            {
                _isButtonVisible = value;
                SignalPropertyChanged("IsButtonVisible");
            }

            get { return _isButtonVisible; }
        }

        public Action ButtonClickEventHandler
        {
            set
            {
                _buttonClickDelegate = value;
            }

            get { return _buttonClickDelegate; }
        }

        /// <summary>
        /// The text is set before the button becomes visible, so it appears with its label already
        /// in place.
        /// </summary>
        public void ShowMessageButton(string messageButtonText)
        {
            MessageButtonText = messageButtonText;
            IsButtonVisible = true;
        }

        public void HideMessageButton()
        {
            IsButtonVisible = false;
        }

        public bool CanClickMessageButton()
        {
            return MessageButtonEnabled;
        }

        public void ClickMessageButton()
        {
            if (_buttonClickDelegate != null)
            {
                _buttonClickDelegate();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Events go out only when a handler is attached; with none, a property change is just
        /// stored.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            // ReSharper disable UseNullPropagation
            if (PropertyChanged != null)
            // ReSharper restore UseNullPropagation
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
