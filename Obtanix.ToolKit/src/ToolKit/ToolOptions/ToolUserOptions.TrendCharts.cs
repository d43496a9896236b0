/*
 * Keeps the user's saved trend chart configurations in the user options file; replacing the list
 * marks the options changed.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// The trend chart set-ups the user saved with the tool (<see cref="TrendChartConfiguration"/>).
    /// </summary>
    public partial class ToolUserOptions
    {
        private ObservableCollection<TrendChartConfiguration> _trendChartConfigurations = new ObservableCollection<TrendChartConfiguration>();

        [JsonProperty]
        public ObservableCollection<TrendChartConfiguration> TrendChartConfigurations
        {
            get { return _trendChartConfigurations; }
            set
            {
                // Null becomes an empty collection, so readers never see null.
                _trendChartConfigurations = value ?? new ObservableCollection<TrendChartConfiguration>();
                // Only replacing the list marks changes; adding or removing items does not, so
                // callers such as AddConfiguration call NotifyChanges themselves.
                NotifyChanges();
            }
        }
    }
}
