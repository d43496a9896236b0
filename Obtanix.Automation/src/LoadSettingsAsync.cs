/*
 * Loads a settings file into a device's parameter document by running a LoadSettingsProcedure and
 * answering its prompts without user interaction. The constructor checks the file and queues
 * StartLoad on the shared synchronization context, where the procedure is built, hooked and
 * started. Most prompts get a fixed answer. Two can fail the load: a conversion with missing
 * target settings under strict compatibility, and disabled Save Values unless that is allowed.
 * Success and failure both end in LoadFinished, which calls the settingsLoaded callback and
 * disposes; failures set Exception first, so the caller tells them apart by checking it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.SettingsConversion;

namespace Obtanix.Automation
{
    internal class LoadSettingsAsync : IDisposable
    {
        private const string IncompatibleConversionMessage = "The settings file is not strictly compatible with the device's application.";

        private readonly Action _settingsLoaded;
        private readonly SettingsFile _settings;
        /// <summary>
        /// When true, a conversion that leaves target settings missing fails the load.
        /// </summary>
        private readonly bool _strictCompatibilityRequired;
        /// <summary>
        /// When true, a device that refuses Save Values is told to enable it instead of failing the
        /// load.
        /// </summary>
        private readonly bool _allowLoadOnSaveValuesDisabled;
        private LoadSettingsProcedure _loadProcedure;
        private readonly Device _device;

        /// <summary>
        /// Throws ArgumentException for a missing file. Otherwise it reads the settings file and
        /// returns with the load queued but not yet started.
        /// </summary>
        internal LoadSettingsAsync(Device device, string filePath, bool strictCompatibility, Action settingsLoaded, bool allowLoadOnSaveValuesDisabled)
        {
            if (!File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path");
            }

            _device = device;
            _strictCompatibilityRequired = strictCompatibility;
            _allowLoadOnSaveValuesDisabled = allowLoadOnSaveValuesDisabled;
            _settingsLoaded = settingsLoaded;
            _settings = new SettingsFile(filePath);

            StartLoad();
        }

        /// <summary>
        /// Unhooks the procedure events and the session's Reconnecting handler. _loadProcedure
        /// stays null if StartLoad failed before creating it, which is why it is checked.
        /// </summary>
        public void Dispose()
        {
            if (_loadProcedure != null)
            {
                _loadProcedure.WaitingForPreloadMessageAcknowledge -= PreloadMessage;
                _loadProcedure.Converted -= Converted;
                _loadProcedure.LockIOWarning -= LockIOWarning;
                _loadProcedure.ConfirmSaveValues -= ConfirmSaveValues;
                _loadProcedure.Dispose();
            }

            if (_device.ParameterDocument.Session != null)
            {
                _device.ParameterDocument.Session.Reconnecting -= Reconnecting;
            }
        }

        /// <summary>
        /// The exception (if any) for the load
        /// </summary>
        public Exception Exception { get; set; }

        private void StartLoad()
        {
            // All procedure work runs inside the posted callback. Any exception from building or
            // starting becomes an Abort with that exception as inner exception, so the caller sees
            // it through Exception and the callback rather than as a throw.
            SynchronizationContextProvider.Singleton.Context.Post(state =>
            {
                try
                {
                    _loadProcedure = new LoadSettingsProcedure(_settings, _device.ParameterDocument, LoadFinished, LoadFailed,
                        null, null, true, true, null, false);
                    _loadProcedure.WaitingForPreloadMessageAcknowledge += PreloadMessage;
                    _loadProcedure.Converted += Converted;
                    _loadProcedure.LockIOWarning += LockIOWarning;
                    _loadProcedure.ConfirmSaveValues += ConfirmSaveValues;
                    _loadProcedure.SaveValuesDisabled += SaveValuesDisabled;
                    _device.ParameterDocument.Session.Reconnecting += Reconnecting;
                    Trace("Starting to load settings");
                    _loadProcedure.Start();
                }
                catch (Exception ex)
                {
                    Abort(new Exception("Failed to load settings", ex));
                }
            }, null);
        }

        /// <summary>
        /// Called synchronously on whichever thread runs LoadFinished; a null callback is skipped.
        /// </summary>
        private void SignalSettingsLoaded()
        {
            if (_settingsLoaded != null)
            {
                _settingsLoaded();
            }
        }

        private void LoadFinished()
        {
            Trace("Finished loading settings");

            SignalSettingsLoaded();
            Dispose();
        }

        private void LoadFailed(string failureDescription)
        {
            Abort(new Exception("Failed to load settings: " + failureDescription));
        }

        /// <summary>
        /// A reconnect while the procedure is resetting the device is ignored. Any other reconnect
        /// aborts the load with an InvalidOperationException.
        /// </summary>
        private void Reconnecting(ISession session)
        {
            if (_loadProcedure.IsResetting)
            {
                return;
            }
            Abort(new InvalidOperationException("Connection to device is lost."));
        }

        private void PreloadMessage(SettingsFile settingsFile)
        {
            _loadProcedure.ContinueLoadWithPreloadMessage();
        }

        /// <summary>
        /// Example: with strict compatibility on and HasMissingTargetSettings true, the load fails
        /// with the incompatibility message. With strict compatibility off, it continues with the
        /// converted file whatever is missing.
        /// </summary>
        private void Converted(ConversionResult result)
        {
            if (result.HasMissingTargetSettings && _strictCompatibilityRequired)
            {
                LoadFailed(IncompatibleConversionMessage);
            }
            else
            {
                _loadProcedure.ContinueLoadAfterConversion(result.SettingsFile);
            }
        }

        private void LockIOWarning(string message)
        {
            // Lock IO warnings and, below, Save Values confirmations are always accepted without a
            // prompt.
            _loadProcedure.ContinueLoadWithLockIO();
        }

        private void ConfirmSaveValues(string message)
        {
            _loadProcedure.ContinueWithEnableSaveValues();   
        }

        private void SaveValuesDisabled(string disabledMessage, string confirmationMessage)
        {
            if (_allowLoadOnSaveValuesDisabled)
            {
                _loadProcedure.ContinueWithEnableSaveValues();
            }
            else
            {
                LoadFailed("The device is not permitting the execution of the Save Values command.");
            }
        }

        /// <summary>
        /// Records the exception and then reuses the success path, so the same callback fires on
        /// failure; callers must read Exception to know which case happened.
        /// </summary>
        private void Abort(Exception exception)
        {
            Trace(exception.Message);
            Exception = exception;

            LoadFinished();
        }
        
        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
