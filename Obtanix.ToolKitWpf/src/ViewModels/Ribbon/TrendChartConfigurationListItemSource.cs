using System;
using Obtanix.ToolKit.ToolOptions;

namespace Obtanix.ToolKitWpf.ViewModels.Ribbon
{
    /// <summary>
    /// Instances of this class can be data-bound to a UI element to display
    /// a saved trend chart configuration in a list and to show it when executed.
    /// </summary>
    public class TrendChartConfigurationListItemSource : IDisposable
    {
        private readonly TrendChartConfiguration _configuration;
        private Action<TrendChartConfiguration> _executeRequested;

        internal TrendChartConfigurationListItemSource(TrendChartConfiguration configuration, Action<TrendChartConfiguration> executeRequested)
        {
            // The callback typically captures the trend window service resolved when the menu was
            // built.
            _configuration = configuration;
            _executeRequested = executeRequested;
        }

        public void Dispose()
        {
            // Drops the callback so the item no longer holds what the callback captured.
            _executeRequested = null;
        }

        /// <summary>
        /// The full name of the item.
        /// </summary>
        public string FullName
        {
            // Read from the configuration on each access, not copied.
            get { return _configuration.ConfigurationName; }
        }

        /// <summary>
        /// Checks if this instance can be executed.
        /// </summary>
        /// <returns>Whether this instance can be executed.</returns>
        public bool CanExecute()
        {
            // Always true.
            return true;
        }

        /// <summary>
        /// Executes this instance if it is allowed.
        /// </summary>
        public void Execute()
        {
            _executeRequested.Invoke(_configuration);
        }
    }
}
