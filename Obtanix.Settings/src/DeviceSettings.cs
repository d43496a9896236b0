/*
 * Holds five parameter dictionaries and a SID document, and passes step-by-step saving to the
 * supplied SettingsSaver. Step-by-step writing goes to a SettingsLoader built from the
 * dictionaries' values. Setting File hands the same file to both, so it must be set before either
 * one steps or before Save is called. Count tells how many parameters a save covers. Save first
 * associates the file with the SID document.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

// The abstraction is that the several classes that save and load settings
// will interact with this class to do it.

// IDeviceSettings provides the essential properties and methods
// This class implements some logic, 

namespace Obtanix.Settings
{
    public class DeviceSettings : IDeviceSettings
    {
        /// <summary>
        /// Count uses these as lookups by ParameterName, while the loader receives only their
        /// Values.
        /// </summary>
        private readonly IDictionary _logicManagerParameters;
        private readonly IDictionary _lookupTableParameters;
        private readonly IDictionary _arrayParameters;
        private readonly IDictionary _parameters;
        private readonly IDictionary _structureParameters;
        private ISettingsFile _settingsFile;

        private readonly ISidDocument _sidDocument;
        private readonly SettingsSaver _settingsSaver;
        private readonly SettingsLoader _settingsLoader;

        public DeviceSettings(
            IParameterDocument parameterDocument,
            IDictionary parameters,
            IDictionary arrayParameters,
            IDictionary lookupTableParameters,
            IDictionary logicManagerParameters,
            IDictionary structureParameters,
            ISidDocument sidDocument,
            SettingsSaver settingsSaver)
        {
            _sidDocument = sidDocument;
            _parameters = parameters;
            _arrayParameters = arrayParameters;
            _lookupTableParameters = lookupTableParameters;
            _logicManagerParameters = logicManagerParameters;
            _structureParameters = structureParameters;

            _settingsSaver = settingsSaver;

            // The loader is built once here from the Values collections; the saver is supplied
            // from outside.
            _settingsLoader = new SettingsLoader(
                parameterDocument,
                parameters.Values,
                arrayParameters.Values,
                lookupTableParameters.Values,
                logicManagerParameters.Values,
                structureParameters.Values);
        }

        public ISettingsFile File
        {
            get => _settingsFile;
            // Keeps the saver and loader pointing at the same file as this object; assigning the
            // field alone would leave them out of step.
            set
            {
                _settingsFile = value;
                _settingsSaver.File = _settingsFile;
                _settingsLoader.SetSettingsFile(_settingsFile);
            }
        }

        public ICollection<GroupDescriptor> SaveSettingsGroups
        {
            get => _settingsSaver.SaveSettingsGroups;
            set => _settingsSaver.SaveSettingsGroups = value;
        }

        public int Count
        {
            get
            {
                // With no groups selected, the count is the sum of all five dictionaries, so a
                // name that appears in two dictionaries is counted twice here, though only once in
                // the branch below.
                if (SaveSettingsGroups.Count == 0)
                {
                    return _parameters.Count + _arrayParameters.Count +
                     _lookupTableParameters.Count +
                     _logicManagerParameters.Count + _structureParameters.Count;
                }
                else
                {
                    // Counts distinct names from the selected groups that appear in any
                    // dictionary. For example, groups {p1, p2} and {p2, p3} with p3 in no
                    // dictionary give 2.
                    var settingKeys = new List<ParameterName>();
                    foreach (GroupDescriptor group in SaveSettingsGroups)
                    {
                        foreach (ParameterName parameterName in group.ParameterNames)
                        {
                            if (_parameters.Contains(parameterName) ||
                                _arrayParameters.Contains(parameterName) ||
                                _lookupTableParameters.Contains(parameterName) ||
                                _logicManagerParameters.Contains(parameterName) ||
                                _structureParameters.Contains(parameterName))
                            {
                                if (!settingKeys.Contains(parameterName))
                                {
                                    settingKeys.Add(parameterName);
                                }
                            }
                        }
                    }
                    return settingKeys.Count;
                }
            }
        }

        public bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate)
        {
            return _settingsSaver.SaveNextSetting(saveSettingDelegate);
        }

        public void AbortSavingSettings()
        {
            _settingsSaver.Abort();
        }

        public bool ExpectSaveValuesAfterSettingsLoad
        {
            get => _settingsLoader.ExpectSaveValuesAfterLoad;
            set => _settingsLoader.ExpectSaveValuesAfterLoad = value;
        }

        public bool WriteHasFailed => _settingsLoader.WriteHasFailed;

        public bool ReadFailed => _settingsSaver.ReadFailed;

        public bool WriteNonDefaultSettingsOnly
        {
            get => _settingsLoader.WriteNonDefaultSettingsOnly;
            set => _settingsLoader.WriteNonDefaultSettingsOnly = value;
        }

        public bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate)
        {
            return _settingsLoader.WriteNextSetting(writeSettingDelegate);
        }

        public void AbortWritingSettings()
        {
            _settingsLoader.Abort();
        }

        public void AssignSettingsFileProperties()
        {
            // Throws NullReferenceException if File has not been set.
            _settingsFile.AssociateWith(_sidDocument);
        }

        public void Save(System.Action saveFinished, System.Action<string> saveFailed)
        {
            // The association happens before the file's own Save, so the file is linked to this
            // SID document when it is written.
            AssignSettingsFileProperties();

            _settingsFile.Save(saveFinished, saveFailed);
        }

        public static void TraceWriteError(IParameter parameter, string identifier, string errorMessage)
        {
            // Hidden parameters are logged under the identifier passed in instead of their Name,
            // with the "Load Settings" category.
            if (parameter.IsHidden)
                Trace.WriteLine("Error writing setting " + identifier + ": " + errorMessage, "Load Settings");
            else
                Trace.WriteLine("Error writing setting " + parameter.Name?.ToString() + ": " + errorMessage, "Load Settings");
        }

        public static void TraceSaveError(IParameter parameter, string identifier, string errorMessage)
        {
            // Mirrors TraceWriteError for save failures, with the "Save Settings" category.
            if (parameter.IsHidden)
                Trace.WriteLine("Error saving setting " + identifier + ": " + errorMessage, "Save Settings");
            else
                Trace.WriteLine("Error saving setting " + parameter.Name?.ToString() + ": " + errorMessage, "Save Settings");
        }
    }
}
