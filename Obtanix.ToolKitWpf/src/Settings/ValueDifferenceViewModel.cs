using Obtanix.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// One row of the settings comparison: a setting whose value differs between the two files
    /// (Value1 of the other file, Value2 of the reference file).
    /// </summary>
    public class ValueDifferenceViewModel
    {
        public ValueDifferenceViewModel(IValueDifference valueDifference, SettingsComparisonViewModel settingsComparison)
        {
            ValueDifference = valueDifference;
            SettingsComparison = settingsComparison;
        }

        public IValueDifference ValueDifference { get; }

        public string Name => ValueDifference.Name;

        public string Value1 => ValueDifference.Value1;

        public string Value2 => ValueDifference.Value2;

        protected SettingsComparisonViewModel SettingsComparison { get; }
    }
}
