using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Represents an item in the "Add to Trend" context menu when the IDE is open.
    /// </summary>
    public class AddToExistingTrendMenuItemViewModel
    {
        ITrendService _trendService;
        Func<IEnumerable<TrendServicePlotInfo>> _getPlots;

        /// <summary>
        /// Initializes a new instance of <see cref="AddToExistingTrendMenuItemViewModel"/>.
        /// </summary>
        /// <param name="trendService">TrendService instance</param>
        /// <param name="trendName">Name of trend anchor</param>
        /// <param name="getPlots">Function that returns TrendServicePlotInfo for the plots desired to the added.</param>
        internal AddToExistingTrendMenuItemViewModel(ITrendService trendService, string trendName, 
            Func<IEnumerable<TrendServicePlotInfo>> getPlots)
        {
            _trendService = trendService;
            TrendName = trendName;
            _getPlots = getPlots;
        }

        /// <summary>
        /// Gets the name of the target trend anchor
        /// </summary>
        public string TrendName
        {
            // Get-only, so it is set once in the constructor.
            get;
        }

        /// <summary>
        /// Determines if the context menu item should be enabled.
        /// </summary>
        /// <returns>True if the item should be enabled; otherwise false.</returns>
        public bool CanExecute()
        {
            // Count() enumerates the whole sequence. _getPlots is called again in Execute, so the
            // plots may differ between this check and execution.
            if (_getPlots().Count() == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the context menu item.
        /// </summary>
        public void Execute()
        {
            // Execute does not call CanExecute itself. An empty plot sequence still reaches
            // AddToTrend.
            _trendService.AddToTrend(_getPlots(), TrendName);
        }
    }
}
