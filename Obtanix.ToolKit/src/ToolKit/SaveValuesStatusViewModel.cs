/*
 * Tracks one save-values request on a device, from start to result. The constructor starts the
 * request at once and passes five callbacks: finished, failed, prompt to enable, confirm, and
 * command disabled. These callbacks move State between Saving, Disabled, Confirming and Finished,
 * and fill in the matching messages. When the device asks for enabling or confirmation, the
 * callback's action is stored, and ContinueWithEnableSaveValues runs it after setting the state
 * back to Saving. The dialog can close by OK in any state except Saving.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Utility;
using System.Runtime.CompilerServices;

namespace Obtanix.ToolKit
{
    public class SaveValuesStatusViewModel : INotifyPropertyChanged
    {
        public const string SuccessMessage = "The device has successfully saved it's values.";
        public const string FailureMessage = "The device is unable to save values: ";
        public const string SavingMessage = "The device is currently saving values, please wait... ";
        public const string ConnectionLostMessage = "The status of the save values operation is unknown: ";

        private string _displayMessage;
        private string _disabledMessage;
        private string _confirmationMessage;
        private string _proceedMessage = "Press 'Continue' to enable and execute...";

        private Action _saveValuesEnablingAction;

        private IParameterDocument _parameterDocument;
        private readonly IUserInteraction _userInteraction;
        private SaveValuesState _state;

        public SaveValuesStatusViewModel(IParameterDocument parameterDocument, IUserInteraction userInteraction)
        {
            // State and message are set before the SaveValues call, so a callback that runs during
            // that call is not overwritten afterwards.
            this.State = SaveValuesState.Saving;
            DisplayMessage = SavingMessage;

            _parameterDocument = parameterDocument;
            _userInteraction = userInteraction;
            _parameterDocument.SaveValues(SaveFinished, SaveFailed, PromptToEnableSave, ConfirmSave, SaveCommandDisabled);
        }

        /// <summary>
        /// Must follow a Disabled or Confirming callback, which stores the action; before that the
        /// stored delegate is null, and invoking it throws NullReferenceException.
        /// </summary>
        public void ContinueWithEnableSaveValues()
        {
            State = SaveValuesState.Saving;
            DisplayMessage = SavingMessage;
            _saveValuesEnablingAction();
        }

        public string DisplayMessage
        {
            get { return _displayMessage; }
            private set
            {
                _displayMessage = value;
                SignalPropertyChanged();
            }
        }

        public string DisabledMessage
        {
            get { return _disabledMessage; }
            private set
            {
                _disabledMessage = value;
                SignalPropertyChanged();
                // The Available flags are computed from the messages, so each message setter also
                // raises its flag's name.
                SignalPropertyChanged("DisabledMessageAvailable");
            }
        }

        public bool DisabledMessageAvailable
        {
            // True for any non-empty text; both null and an empty string hide the message.
            get { return !string.IsNullOrEmpty(_disabledMessage); }
        }

        public string ConfirmationMessage
        {
            get { return _confirmationMessage; }
            private set
            {
                _confirmationMessage = value;
                SignalPropertyChanged();
                SignalPropertyChanged("ConfirmationMessageAvailable");
            }
        }

        public bool ConfirmationMessageAvailable
        {
            get { return !string.IsNullOrEmpty(_confirmationMessage); }
        }

        public string ProceedMessage
        {
            get { return _proceedMessage; }
        }

        public SaveValuesState State
        {
            get { return _state; }
            set
            {
                _state = value;
                SignalPropertyChanged();
            }
        }
        
        public bool CanCloseByOk()
        {
            // Saving is the only state that blocks OK; Disabled and Confirming wait for Continue
            // but can still be closed.
            return State != SaveValuesState.Saving;
        }

        public enum SaveValuesState
        {
            Confirming,
            Saving,
            Disabled,
            Finished
        }

        private void SaveFinished(SessionRequestResult result)
        {
            PromptForFinish(SuccessMessage);
        }

        private void SaveFailed(string failure)
        {
            // The connection state at the time of the failure picks the prefix: if connected, the
            // result is "The device is unable to save values: " plus the failure text; otherwise
            // the unknown-status prefix is used.
            string preMessage = _parameterDocument.Session.IsConnected ? FailureMessage : ConnectionLostMessage;
            PromptForFinish(preMessage + failure);
        }

        private void SaveCommandDisabled(String errorMessage)
        {
            // A null or empty message from the device is replaced by a fixed text, then goes
            // through the normal failure path.
            SaveFailed(String.IsNullOrEmpty(errorMessage) ? "The device is not permitting the execution of the Save Values command." : errorMessage);
        }

        private void PromptToEnableSave(string disabledMessage, string confirmationMessage, Action enablingAction)
        {
            // Both texts are shown in the Disabled state; ConfirmSave below sets only the
            // confirmation text and leaves any earlier disabled text in place.
            DisabledMessage = disabledMessage;
            ConfirmationMessage = confirmationMessage;
            State = SaveValuesState.Disabled;
            _saveValuesEnablingAction = enablingAction;
        }

        private void ConfirmSave(string confirmationMessage, Action enablingAction)
        {
            ConfirmationMessage = confirmationMessage;
            State = SaveValuesState.Confirming;
            _saveValuesEnablingAction = enablingAction;
        }

        private void PromptForFinish(string finishedMessage)
        {
            State = SaveValuesState.Finished;
            DisplayMessage = finishedMessage;
            // Asks the UI to refresh once the final state and message are both set.
            _userInteraction.RequestUIUpdate();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
