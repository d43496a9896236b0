using System;
using System.Collections.Generic;

using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;

using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;

namespace Obtanix.Automation
{
    /// <summary>
    /// A class that handles asynchronous operations for saving settings groups.
    /// </summary>
    internal class SaveSettingsAsync : IDisposable
    {
        /// <summary>
        /// Cleared in Dispose, so the success callback fires at most once after disposal.
        /// </summary>
        private Action _settingsSaved;
        private readonly SettingsFile _settings;
        private readonly string[] _settingsGroupNames;
        private readonly string _notes;
        private SaveSettingsProcedure _saveProcedure;
        private Device _device;

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="device">The connected device to save settings on.</param>
        /// <param name="filePath">The file path to save the device settings to.</param>
        /// <param name="settingsGroupNames">The names of the settings groups to save.</param>
        /// <param name="notes">File notes to include in the settings file.</param>
        /// <param name="settingsSaved">An callback delegate to call when settings are finished being saved.</param>
        internal SaveSettingsAsync(Device device, string filePath, string[] settingsGroupNames, string notes, Action settingsSaved)
        {
            _device = device;
            _settingsGroupNames = settingsGroupNames;
            _notes = notes;
            _settingsSaved = settingsSaved;
            // The settings file object is created here, but nothing is written until the procedure
            // reaches its save steps.
            _settings = new SettingsFile(filePath);

            // The save starts from the constructor, so the caller's callback may run before it has
            // stored the returned object.
            StartSave();
        }

        /// <summary>
        /// Dispose Method
        /// </summary>
        public void Dispose()
        {
            _settingsSaved = null;
            if (_saveProcedure != null)
            {
                _saveProcedure.Dispose();
                _saveProcedure = null; 
                // The handler is removed only when a procedure exists, matching the line where it
                // is added after the procedure is created.
                _device.ParameterDocument.Session.Reconnecting -= Reconnecting;
            }
        }

        /// <summary>
        /// Exception thrown during file save.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Start the save settings file operation.
        /// </summary>
        private void StartSave()
        {
            // All the work is posted to the shared automation context, so the constructor returns
            // before the save begins.
            SynchronizationContextProvider.Singleton.Context.Post((_) =>
            {
                try
                {
                    _saveProcedure = new SaveSettingsProcedure(
                        parameterDocument: _device.ParameterDocument,
                        settings:          _settings,
                        saveDate:          true,
                        saveNotes:         false,
                        successCallback:   SaveFinished,
                        failureCallback:   SaveFailed);
                    _saveProcedure.ReadyForGroups += ReadyForGroups;
                    _saveProcedure.ReadyForNotes += ReadyForNotes;
                    // A reconnect during the save is treated as a lost connection and aborts the
                    // save.
                    _device.ParameterDocument.Session.Reconnecting += Reconnecting;
                    Trace("Starting to save settings");
                    _saveProcedure.Start();
                }
                catch (Exception e)
                {
                    Abort(new Exception("Failed to save settings", e));
                }
            },
            null);
        }

        /// <summary>
        /// Called on save success.
        /// </summary>
        private void SignalSettingsSaved()
        {
            _settingsSaved?.Invoke();
        }

        /// <summary>
        /// Called when the SaveSettingsProcedure self-destructs after succeess.
        /// </summary>
        private void SaveFinished()
        {
            Trace("Finished saving settings");
            // This also runs on failure because Abort routes here, so callers must check Exception
            // to tell success from failure.
            SignalSettingsSaved();
            Dispose();
        }

        /// <summary>
        /// Called when the SaveSettingsProcedure self-destructs after failure.
        /// </summary>
        /// <param name="failureDescription"></param>
        private void SaveFailed(string failureDescription)
        {
            Abort(new Exception("Failed to save settings: " + failureDescription));
        }

        /// <summary>
        /// Every requested name must match a group descriptor by exact, case-sensitive name. The
        /// first missing name aborts the whole save, and then no groups are passed on.
        /// </summary>
        private void ReadyForGroups(IParameterDocument parameterDocument)
        {
            List<GroupDescriptor> groupDescriptors = new List<GroupDescriptor>();
            // A null group name array throws here when the procedure asks for groups.
            foreach (var groupName in _settingsGroupNames)
            {
                bool groupFound = false;
                foreach (GroupDescriptor groupDescriptor in parameterDocument.SidDocument.GroupDescriptors.Values)
                {
                    if (groupDescriptor.Name.Equals(groupName))
                    {
                        groupDescriptors.Add(groupDescriptor);
                        groupFound = true;
                        break;
                    }
                }

                if (!groupFound)
                {
                    Abort(new Exception("Invalid group name: " + groupName));
                    return;
                }
            }

            _saveProcedure.ContinueSaveWithGroups(groupDescriptors);
        }

        private void ReadyForNotes()
        {
            _saveProcedure.ContinueSaveWithNotes(_notes);
        }

        private void Reconnecting(ISession session)
        {
            Abort(new InvalidOperationException("Connect to device is lost."));
        }

        /// <summary>
        /// The exception is recorded before the completion path runs, so the callback can read it.
        /// </summary>
        private void Abort(Exception exception)
        {
            Trace(exception.Message);
            Exception = exception;
            SaveFinished();
        }

        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
