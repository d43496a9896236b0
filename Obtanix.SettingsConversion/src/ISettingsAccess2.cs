using System.Collections.Generic;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// Gives a conversion plug-in the names of the original file's settings and each setting of the
    /// original (read only) and converted file by name.
    /// </summary>
    public interface ISettingsAccess2
    {
        ICollection<string> SourceSettingNames { get; }

        IBasicSetting1 GetSourceSetting(string settingName);

        IBasicSetting1 GetTargetSetting(string settingName);
    }
}
