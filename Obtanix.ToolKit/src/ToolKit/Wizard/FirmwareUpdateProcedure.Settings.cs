using System;
using System.Collections.Generic;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Settings preserved across an application load. Once the device is chosen and its product
    /// accepted, the device's settings are read into a settings file in the settings directory
    /// (a login first where the device asks for one: RequestForSecurityLogin, answered with
    /// ContinueWithSecurity; the groups to keep: ReadyForSettingsGroups, answered with
    /// ContinueLoadWithGroups; SaveSettingsStarted and SettingRead tell the progress). After the
    /// restart the file is converted where the new application differs (RequestToConvertSettings,
    /// answered with ContinueLoadWithConvertedSettings) and loaded into the device
    /// (RequestToLoadSettings, whose callback ends the load). A device that comes back as
    /// another application (a new session) is asked for again (RequestForNetworkAndSession).
    /// </summary>
    public partial class FirmwareUpdateProcedure
    {
        private readonly string _settingsDirectory;
        private bool _preserveSettings;
        private SettingsFile _preservedSettings;
        private SaveSettingsProcedure _saveSettingsProcedure;
        private LoadSettingsProcedure _loadSettingsProcedure;
        private Action _continueAfterSecurity;

        /// <summary>Asks for the settings groups to keep; answered with ContinueLoadWithGroups.</summary>
        public event Action<IParameterDocument> ReadyForSettingsGroups;

        /// <summary>The number of settings to read from the device.</summary>
        public event Action<long> SaveSettingsStarted;

        /// <summary>The number of settings read so far.</summary>
        public event Action<long> SettingRead;

        /// <summary>The loaded application takes other settings: the saved file and the new application; answered with ContinueLoadWithConvertedSettings.</summary>
        public event Action<SettingsFile, ApplicationIdentifier> RequestToConvertSettings;

        /// <summary>The device asks for a login before its settings are read or written; answered with ContinueWithSecurity.</summary>
        public event Action<Device> RequestForSecurityLogin;

        /// <summary>Loads the settings file into the device's document, then calls the action given.</summary>
        public event Action<SettingsFile, IParameterDocument, Action> RequestToLoadSettings;

        /// <summary>The settings of the device are kept across the load.</summary>
        public void ContinueLoadWithSettingsPreserve()
        {
            if (_state != State.WaitForPreserveReply)
            {
                return;
            }
            _preserveSettings = true;
            ContinueLoadWithoutSettingsPreserve();
        }

        public void ContinueLoadWithGroups(ICollection<GroupDescriptor> groups)
        {
            if (_state == State.SavingSettings && _saveSettingsProcedure != null)
            {
                _saveSettingsProcedure.ContinueSaveWithGroups(groups ?? new GroupDescriptor[0]);
            }
        }

        public void ContinueLoadWithConvertedSettings(SettingsFile settingsFile)
        {
            if (_state != State.LoadingSettings || settingsFile == null)
            {
                return;
            }
            _preservedSettings = settingsFile;
            LoadPreservedSettings();
        }

        /// <summary>The login the device asked for is done.</summary>
        public void ContinueWithSecurity()
        {
            var next = _continueAfterSecurity;
            _continueAfterSecurity = null;
            next?.Invoke();
        }

        private IParameterDocument DeviceParameterDocument(out Device device)
        {
            device = _network?.GetDevice(_session);
            return device?.ParameterDocument;
        }

        /// <summary>Asks for a login where the device has security the user is not logged in to; then goes on.</summary>
        private void WithSecurity(Device device, Action next)
        {
            var security = device.Session?.Security;
            if (RequestForSecurityLogin == null || security == null || !security.CanLogin || security.IsLoggedInWithCredentials)
            {
                next();
                return;
            }
            _continueAfterSecurity = next;
            RequestForSecurityLogin(device);
        }

        private void SavePreservedSettings()
        {
            _state = State.SavingSettings;
            var parameterDocument = DeviceParameterDocument(out Device device);
            if (parameterDocument == null)
            {
                Fail("The settings of " + _session.DeviceNetworkId + " cannot be read: it has no interface description.");
                return;
            }
            WithSecurity(device, () => ReadSettings(parameterDocument));
        }

        private void ReadSettings(IParameterDocument parameterDocument)
        {
            if (_state != State.SavingSettings)
            {
                return;
            }
            var sidDocument = parameterDocument.SidDocument;
            // Filled with what the device holds (a file made from the SID would start from its defaults).
            var settingsFile = new SettingsFile(Path.Combine(_settingsDirectory ?? string.Empty,
                sidDocument.Identifier.AsFilenameWithoutExtension + " " + DateTime.Now.ToString("yyyy-MMM-dd HH.mm.ss") + SettingsFile.SettingsFileExt));
            _saveSettingsProcedure = new SaveSettingsProcedure(parameterDocument, settingsFile, true, false,
                () => SettingsSaved(settingsFile), reason => Fail("The settings could not be saved: " + reason));
            if (ReadyForSettingsGroups != null)
            {
                _saveSettingsProcedure.ReadyForGroups += document => ReadyForSettingsGroups?.Invoke(document);
            }
            _saveSettingsProcedure.SaveStarted += count => SaveSettingsStarted?.Invoke(count);
            _saveSettingsProcedure.SettingRead += count => SettingRead?.Invoke(count);
            _saveSettingsProcedure.Start();
        }

        private void SettingsSaved(SettingsFile settingsFile)
        {
            _saveSettingsProcedure = null;
            if (_state != State.SavingSettings)
            {
                return;
            }
            _preservedSettings = settingsFile;
            ContinueLoadAfterProductIdAcknowledge();
        }

        /// <summary>The device runs the loaded application: the saved settings go back into it.</summary>
        private void RestorePreservedSettings()
        {
            // The settings are written through the network's communications, quiet while programming.
            if (_communicationsSuspended)
            {
                _communicationsSuspended = false;
                _network.RestoreCommunications();
            }
            if (!_session.IsConnected)
            {
                // The device runs another application: its session ends, and the settings go to
                // the device as the caller connects to it again (RequestForNetworkAndSession).
                StopListening();
                _session = null;
                _state = State.WaitForSession;
                if (RequestForNetworkAndSession != null)
                {
                    RequestForNetworkAndSession();
                }
                else
                {
                    Fail("The application was loaded, but the device was not connected again to load the settings. They were saved in " + _preservedSettings.FilePath + ".");
                }
                return;
            }
            _state = State.LoadingSettings;
            var parameterDocument = DeviceParameterDocument(out Device device);
            if (parameterDocument == null)
            {
                Fail("The application was loaded, but the device has no interface description to load the settings into. They were saved in " + _preservedSettings.FilePath + ".");
                return;
            }
            var targetIdentifier = parameterDocument.SidDocument.Identifier;
            if (RequestToConvertSettings != null && !_preservedSettings.IsCompatibleWith(parameterDocument.SidDocument))
            {
                RequestToConvertSettings(_preservedSettings, targetIdentifier);
                return;
            }
            LoadPreservedSettings();
        }

        private void LoadPreservedSettings()
        {
            var parameterDocument = DeviceParameterDocument(out Device device);
            if (parameterDocument == null)
            {
                Fail("The connection to the device was lost. The settings were saved in " + _preservedSettings.FilePath + ".");
                return;
            }
            WithSecurity(device, () => WriteSettings(parameterDocument));
        }

        private void WriteSettings(IParameterDocument parameterDocument)
        {
            if (_state != State.LoadingSettings)
            {
                return;
            }
            var settingsFile = _preservedSettings;
            Action loaded = () =>
            {
                if (_state != State.LoadingSettings)
                {
                    return;
                }
                _preservedSettings = null;
                Finish();
            };
            if (RequestToLoadSettings != null)
            {
                RequestToLoadSettings(settingsFile, parameterDocument, loaded);
                return;
            }
            _loadSettingsProcedure = new LoadSettingsProcedure(settingsFile, parameterDocument, loaded,
                reason => Fail("The settings could not be loaded: " + reason + " They were saved in " + settingsFile.FilePath + "."),
                null, null, false, false, null, false);
            _loadSettingsProcedure.Start();
        }

        private void EndSettingsPreservation()
        {
            _continueAfterSecurity = null;
            _saveSettingsProcedure?.Dispose();
            _saveSettingsProcedure = null;
            _loadSettingsProcedure?.Dispose();
            _loadSettingsProcedure = null;
        }
    }
}
