/*
 * Checks whether a settings file on disk matches a device's current settings. The constructor
 * reads the file synchronously, then queues a save of the device's settings into a temporary file.
 * The save procedure calls back for groups and notes, and when it finishes the two files are
 * compared in both directions. Both success and Abort end in CompareFinished, which calls the
 * finished delegate and then disposes, deleting the temporary file. Callers read SettingsMatch and
 * Exception inside that delegate.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Obtanix.Settings;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using System.IO;

namespace Obtanix.Automation
{
    internal class CompareSettingsAsync : IDisposable
    {
        /// <summary>
        /// Left null on a successful run; Abort sets it before the finished delegate is called.
        /// </summary>
        public Exception Exception { get; set; }

        private Action _finished;

        private readonly SettingsFile _originalSettings;
        private readonly SettingsFile _deviceSettings;
        private readonly string[] _settingsGroupNames;
        private readonly string _temporarySettingsFilePath;
        private SaveSettingsProcedure _saveProcedure;
        private Device _device;
        /// <summary>
        /// Stays false unless CompareSettings runs, so an aborted run reports a mismatch.
        /// </summary>
        private bool _settingsMatch;
        private bool _disposed = false;

        public bool SettingsMatch
        {
            get { return _settingsMatch; }
        }

        internal CompareSettingsAsync(Device device, string filePath, string[] settingsGroupNames, Action finished)
        {
            _device = device;
            _settingsGroupNames = settingsGroupNames;
            _finished = finished;

            try
            {
                if (!File.Exists(filePath))
                {
                    // Abort here calls the finished delegate and Dispose before the constructor
                    // returns, and no temporary path is created.
                    Abort(new ArgumentException("File does not exist: " + filePath + "."));
                    return;
                }

                _originalSettings = new SettingsFile(filePath);

                // Runs the asynchronous read on a thread pool thread and blocks until it
                // completes, so a read failure is thrown here and caught below.
                Task.Run(async () => await _originalSettings.ReadAsync(null)).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                // The path comes from the argument, since _originalSettings may still be null here.
                Abort(new ArgumentException("Error reading the settings file: " + filePath + ". The file may not be a valid settings file or the file might be a newer version that is not supported by this version of ToolKit."));
                return;
            }

            _temporarySettingsFilePath = CreateTemporarySettingsFilePath();
            _deviceSettings = new SettingsFile(_temporarySettingsFilePath);

            StartSave();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // Set first so that a second call, such as a caller disposing after CompareFinished
            // already did, does nothing.
            _disposed = true;

            if (_saveProcedure != null)
            {
                _saveProcedure.Dispose();
            }

            if (_originalSettings != null)
            {
                _originalSettings.Dispose();
            }

            if (_deviceSettings != null)
            {
                _deviceSettings.Dispose();

                // Reached only when _deviceSettings was created, which happens only after the
                // original file was read successfully.
                if (File.Exists(_temporarySettingsFilePath))
                {
                    File.Delete(_temporarySettingsFilePath);
                }
            }
        }

        private string CreateTemporarySettingsFilePath()
        {
            // Uses a second-resolution timestamp with periods in place of colons, which are not
            // valid in Windows file names. Path.GetTempPath ends with a separator, so the file
            // lands directly in the temp folder.
            return Path.GetTempPath() + "__DeviceSettings." + DateTime.Now.ToString("yyyy-MMM-dd HH.mm.ss") + ".wset";
        }

        private void StartSave()
        {
            // The save is queued on the shared synchronization context rather than run inline, so
            // the constructor returns before saving begins. Exceptions thrown while creating or
            // starting the save become an Abort.
            SynchronizationContextProvider.Singleton.Context.Post(delegate(object state)
            {
                try
                {

                    _saveProcedure = new SaveSettingsProcedure(_device.ParameterDocument, _deviceSettings, true, false, SaveFinished, SaveFailed);
                    // Attached before Start so that requests raised once saving begins reach these
                    // handlers.
                    _saveProcedure.ReadyForGroups += ReadyForGroups;
                    _saveProcedure.ReadyForNotes += ReadyForNotes;

                    Trace("Starting to save settings");
                    _saveProcedure.Start();
                }
                catch (Exception saveException)
                {
                    Abort(new Exception("Failed to save settings", saveException));
                }
            }, null);
        }

        private void SignalFinished()
        {
            if (_finished != null)
            {
                _finished();
            }
        }

        private void SaveFinished()
        {
            Trace("Finished saving settings");
            CompareSettings();
        }

        private void SaveFailed(string failureDescription)
        {
            Abort(new Exception("Failed to save settings: " + failureDescription));
        }

        private void ReadyForGroups(IParameterDocument parameterDocument)
        {
            // Collects descriptors for the requested names by exact, case-sensitive match; with
            // null names an empty list is passed on. Example: for names {"A","B"} with no group
            // called "B", the run aborts with "Invalid group name: B" and the save is never
            // continued.
            List<GroupDescriptor> grodesList = new List<GroupDescriptor>();

            if (_settingsGroupNames != null)
            {
                foreach (string groupName in _settingsGroupNames)
                {
                    bool groupFound = false;
                    foreach (GroupDescriptor groupDescriptor in parameterDocument.SidDocument.GroupDescriptors.Values)
                    {
                        if (groupDescriptor.Name.Equals(groupName))
                        {
                            grodesList.Add(groupDescriptor);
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
            }

            _saveProcedure.ContinueSaveWithGroups(grodesList);
        }

        private void ReadyForNotes()
        {
            _saveProcedure.ContinueSaveWithNotes("Temporary settings for comparison");
        }

        private void CompareSettings()
        {
            Trace("Comparing settings");

            // A match needs all three sets empty: nothing in the file missing from the device,
            // nothing on the device missing from the file, and no parameter values that differ.
            _settingsMatch = (
                _originalSettings.GetSettingsMissingFrom(_deviceSettings).Count() == 0 &&
                _deviceSettings.GetSettingsMissingFrom(_originalSettings).Count() == 0 &&
                _originalSettings.GetParameterValueDifferences(_deviceSettings).Count() == 0
                );

            CompareFinished();
        }

        private void CompareFinished()
        {
            Trace("Compare finished");
            // The delegate runs before Dispose, so it can still read SettingsMatch and Exception
            // before the settings files are disposed.
            SignalFinished();
            Dispose();
        }

        private void Abort(Exception exception)
        {
            Trace(exception.Message);
            Exception = exception;
            CompareFinished();
        }

        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
