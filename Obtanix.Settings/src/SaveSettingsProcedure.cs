using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Reads a device's settings into a settings file: the user picks the settings groups
    /// (ReadyForGroups, answered by ContinueSaveWithGroups), the settings are read one by one,
    /// then the user may give notes (ReadyForNotes, answered by ContinueSaveWithNotes). With
    /// saveDate the file is then written to its path; without, it is only filled. Every caller that
    /// handles ReadyForNotes answers with the notes it wants in the file, whatever its saveNotes.
    /// </summary>
    public class SaveSettingsProcedure : IDisposable
    {
        private readonly IParameterDocument _parameterDocument;
        private readonly ISettingsFile _settings;
        private readonly bool _saveDate;
        private Action _successCallback;
        private Action<string> _failureCallback;
        private IDeviceSettings _deviceSettings;
        private int _readCount;

        public SaveSettingsProcedure(IParameterDocument parameterDocument, ISettingsFile settings, bool saveDate, bool saveNotes, Action successCallback, Action<string> failureCallback)
        {
            _parameterDocument = parameterDocument;
            _settings = settings;
            _saveDate = saveDate;
            _successCallback = successCallback;
            _failureCallback = failureCallback;
        }

        /// <summary>Answered by ContinueSaveWithGroups; without a handler all settings are read.</summary>
        public event Action<IParameterDocument> ReadyForGroups;

        /// <summary>Answered by ContinueSaveWithNotes; without a handler the notes stay as they are.</summary>
        public event Action ReadyForNotes;

        /// <summary>The number of settings to read.</summary>
        public event Action<int> SaveStarted;

        /// <summary>The number of settings read before this one.</summary>
        public event Action<int> SettingRead;

        public void Start()
        {
            try
            {
                _deviceSettings = _parameterDocument.GetSettingsForRead();
                _deviceSettings.File = _settings;
            }
            catch (Exception ex)
            {
                Fail(ex.Message);
                return;
            }
            if (ReadyForGroups != null)
                ReadyForGroups(_parameterDocument);
            else
                ContinueSaveWithGroups(new GroupDescriptor[0]);
        }

        public void ContinueSaveWithGroups(ICollection<GroupDescriptor> groups)
        {
            _deviceSettings.SaveSettingsGroups = groups;
            SaveStarted?.Invoke(_deviceSettings.Count);
            SaveNextSetting();
        }

        private void SaveNextSetting()
        {
            if (_deviceSettings != null && !_deviceSettings.SaveNextSetting(SettingSaved))
                AllSettingsRead();
        }

        private void SettingSaved(bool succeeded, ParameterName parameterName)
        {
            SettingRead?.Invoke(_readCount++);
            SaveNextSetting();
        }

        private void AllSettingsRead()
        {
            if (_deviceSettings.ReadFailed)
            {
                Fail("Some settings could not be read from the device.");
                return;
            }
            if (ReadyForNotes != null)
                ReadyForNotes();
            else
                ContinueSaveWithNotes(null);
        }

        /// <summary>Null notes leave the file's notes as they are.</summary>
        public void ContinueSaveWithNotes(string notes)
        {
            if (notes != null)
                _settings.Notes = notes;
            if (_saveDate)
            {
                _deviceSettings.Save(Succeed, Fail);
                return;
            }
            _deviceSettings.AssignSettingsFileProperties();
            Succeed();
        }

        private void Succeed()
        {
            var success = _successCallback;
            Dispose();
            success?.Invoke();
        }

        private void Fail(string failure)
        {
            var failed = _failureCallback;
            Dispose();
            failed?.Invoke(failure);
        }

        public void Dispose()
        {
            _successCallback = null;
            _failureCallback = null;
            _deviceSettings?.AbortSavingSettings();
            _deviceSettings = null;
        }
    }
}
