using Obtanix.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// A comparison row of a composite setting (table, structure...): its differences in detail
    /// open in their own window (ViewDifferences).
    /// </summary>
    public class CompositeValueDifferenceViewModel : ValueDifferenceViewModel
    {
        private readonly CompositeValueDifference _compositeValueDifference;

        public CompositeValueDifferenceViewModel(CompositeValueDifference compositeValueDifference, SettingsComparisonViewModel settingsComparison)
            : base(compositeValueDifference, settingsComparison)
        {
            _compositeValueDifference = compositeValueDifference;
        }

        public void ViewDifferences()
        {
            SettingsComparison.ViewDifferences(_compositeValueDifference);
        }
    }
}
