using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// A setting of the original file (only there) paired by the user with a setting of the
    /// target (only there) under another name: the target takes the original's value (MapValue).
    /// </summary>
    public class SettingsMap
    {
        public SettingsMap(BaseNameDifference sourceSettingNameDifference, BaseNameDifference targetSettingNameDifference)
        {
            SourceSettingNameDifference = sourceSettingNameDifference;
            TargetSettingNameDifference = targetSettingNameDifference;
        }

        public BaseNameDifference SourceSettingNameDifference { get; }

        public BaseNameDifference TargetSettingNameDifference { get; }

        public IParameterDescriptor OriginalParameterDescriptor => SourceSettingNameDifference.Descriptor;

        public IParameterDescriptor TargetParameterDescriptor => TargetSettingNameDifference.Descriptor;

        /// <summary>Adds the target setting to the file with the original setting's value.</summary>
        public IParameter MapValue(SettingsFile settingsFile, ISidDocument sidDocument)
        {
            return TargetSettingNameDifference.MapValue(SourceSettingNameDifference, settingsFile, sidDocument);
        }

        public override string ToString()
        {
            return SourceSettingNameDifference.Name + " -> " + TargetSettingNameDifference.Name;
        }
    }
}
