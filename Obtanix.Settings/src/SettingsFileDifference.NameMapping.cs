namespace Obtanix.Settings
{
    public partial class SettingsFileDifference
    {
        /// <summary>
        /// The user paired a setting only the reference file holds with one only the other file
        /// holds (the value of the first goes to the second): neither is unmatched any longer.
        /// </summary>
        public void ResolveNameDifference(SettingsMap map)
        {
            _unmatchedOtherSettings.Remove(map.SourceSettingNameDifference);
            _unmatchedReferenceSettings.Remove(map.TargetSettingNameDifference);
        }

        /// <summary>The pairing is undone: both settings are unmatched again.</summary>
        public void UnresolveNameDifference(SettingsMap map)
        {
            if (!_unmatchedOtherSettings.Contains(map.SourceSettingNameDifference))
                _unmatchedOtherSettings.Add(map.SourceSettingNameDifference);
            if (!_unmatchedReferenceSettings.Contains(map.TargetSettingNameDifference))
                _unmatchedReferenceSettings.Add(map.TargetSettingNameDifference);
        }
    }
}
