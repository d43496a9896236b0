using System;

using System.Diagnostics;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    /// <summary>
    /// A class that handles asynchronous operations for saving values to nonvolatile memory.
    /// </summary>
    internal class SaveToNonVolatileAsync : IDisposable
    {
        /// <summary>
        /// The completion callback runs on both success and failure; Exception tells them apart.
        /// </summary>
        private readonly Action _saveCompleted;
        private readonly Device _device;

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="device">The connected device to perform the command on.</param>
        /// <param name="saveCompleted">An callback delegate to call when the save command is finished performing.</param>
        internal SaveToNonVolatileAsync(Device device, Action saveCompleted)
        {
            _device = device;
            _saveCompleted = saveCompleted;

            StartSave();
        }

        /// <summary>
        /// Dispose Method
        /// </summary>
        public void Dispose()
        {
            // Guards against a session that is already gone when the helper is disposed.
            if (_device.ParameterDocument.Session != null)
            {
                _device.ParameterDocument.Session.Reconnecting -= Reconnecting;
            }
        }

        /// <summary>
        /// Exception thrown during the save to nonvolatile memory operation.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Start the save to nonvolatile memory operation.
        /// </summary>
        private void StartSave()
        {
            // The save runs later on the shared context, so the constructor returns at once.
            SynchronizationContextProvider.Singleton.Context.Post((_) =>
            {
                try
                {
                    // A reconnect cancels the save in progress and reports a lost connection.
                    _device.ParameterDocument.Session.Reconnecting += Reconnecting;
                    Trace("Starting to save to nonvolatile memory.");
                    _device.ParameterDocument.SaveValues(
                        SaveFinished,
                        SaveFailed,
                        
                        (disabledMessage, confirmationMessage, enablingAction) =>
                        {
                            PromptToEnableSaveValues(disabledMessage, confirmationMessage, enablingAction);
                        },

                        (confirmationMessage, enablingAction) =>
                        {
                            // A plain confirmation is accepted without asking, and the enabling
                            // action runs at once.
                            enablingAction.Invoke();
                        },

                        SaveCommandDisabled
                        );
                }
                catch (Exception e)
                {
                    Abort(new Exception("Failed to save to nonvolatile memory", e));
                }
            },
            null);
        }

        private void SaveCommandDisabled(string failureMessage)
        {
            // A null or empty message from the device is replaced with a generic one.
            SaveFailed(string.IsNullOrEmpty(failureMessage) ? "The device is not permitting the execution of the Save Values command." : failureMessage);
        }

        private void PromptToEnableSaveValues(string disabledMessage, string confirmationMessage, Action enablingAction)
        {
            // We don't currently have a mechanism to prompt the user. Treat this situation as a disabled Save Values command.
            SaveCommandDisabled(disabledMessage);
        }

        /// <summary>
        /// Called on save success.
        /// </summary>
        private void SignalSaveCompleted()
        {
            if (_saveCompleted != null)
            {
                _saveCompleted();
            }
        }

        /// <summary>
        /// Called when the save procedure is finished.
        /// </summary>
        private void SaveFinished(SessionRequestResult result)
        {
            Trace("Finished saving to nonvolatile memory.");
            SignalSaveCompleted();
            Dispose();
        }

        /// <summary>
        /// Called when the save procedure fails.
        /// </summary>
        /// <param name="failureDescription"></param>
        private void SaveFailed(string failureDescription)
        {
            Abort(new Exception("Failed to save to nonvolatile memory: " + failureDescription));
        }

        private void Reconnecting(ISession session)
        {
            // The pending save is cancelled before the abort is reported.
            _device.ParameterDocument.CancelSave();
            Abort(new InvalidOperationException("Connection to device is lost."));
        }

        private void Abort(Exception exception)
        {
            Trace(exception.Message);
            Exception = exception;
            // A default result is passed because the failure paths have no real result.
            SaveFinished(default(SessionRequestResult));
        }

        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
