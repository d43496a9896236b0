using System;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Moves the settings of a device to a settings file (SaveNextSetting, one setting per call)
    /// or from one to the device (WriteNextSetting). Each call returns false when nothing is left.
    /// </summary>
    public partial interface IDeviceSettings
    {
        ISettingsFile File { get; set; }

        ICollection<GroupDescriptor> SaveSettingsGroups { get; set; }

        int Count { get; }

        bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate);

        void AbortSavingSettings();

        bool ExpectSaveValuesAfterSettingsLoad { get; set; }

        bool WriteHasFailed { get; }

        bool ReadFailed { get; }

        bool WriteNonDefaultSettingsOnly { get; set; }

        bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate);

        void AbortWritingSettings();

        void AssignSettingsFileProperties();

        void Save(Action saveFinished, Action<string> saveFailed);
    }
}
