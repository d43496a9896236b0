using System;
using System.Windows;
using System.Windows.Input;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Common.Helpers;
using SciChart.Charting.Visuals;
using SciChart.Core.Framework;
using SciChart.Data.Model;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Controller class providing exposing ICommands for ZoomIn, ZoomOut and ZoomFull for TimeSpan axis
    /// </summary>
    public class TimeSpanZoomInOutModifier : ChartModifierBase
    {
        /// <summary>
        /// Passed as both the min and max fraction to ZoomBy when zooming out.
        /// </summary>
        private const double ZoomFraction = 0.5;
        private readonly ActionCommand _zoomInCommand;
        private readonly ActionCommand _zoomOutCommand;
        private readonly ActionCommand _zoomFullCommand;

        public TimeSpanZoomInOutModifier()
        {
            _zoomInCommand = new ActionCommand(ZoomIn);
            _zoomOutCommand = new ActionCommand(ZoomOut);
            _zoomFullCommand = new ActionCommand(ZoomFull);
        }

        /// <summary>
        /// Gets the ZoomInCommand.
        /// </summary>
        public ICommand ZoomInCommand
        {
            get
            {
                return _zoomInCommand;
            }
        }

        /// <summary>
        /// Gets the ZoomOutCommand.
        /// </summary>
        public ICommand ZoomOutCommand
        {
            get
            {
                return _zoomOutCommand;
            }
        }

        /// <summary>
        /// Gets the ZoomFullCommand.
        /// </summary>
        public ICommand ZoomFullCommand
        {
            get
            {
                return _zoomFullCommand;
            }
        }

        /// <summary>
        /// Performs the zoom operation by applying the new range to the x-axis
        /// </summary>
        public void ZoomIn()
        {
            // The X axis must hold a DateRange, otherwise the cast throws. The visible span is
            // halved and centred. For example, a 0–100 s range gives a diff of 50 s and a new
            // range of 25–75 s.
            var visibleRange = (DateRange)ParentSurface.XAxis.VisibleRange;
            var newRangeDiff = visibleRange.Diff.Ticks / 2;
            var newMin = visibleRange.Min.AddTicks(newRangeDiff / 2);
            var newMax = newMin.AddTicks(newRangeDiff);

            // The state is marked as user-zoomed in X so that the rubber-band modifier's
            // horizontal-zoom handling applies to this zoom too.
            ParentSurface.ZoomState = ZoomStates.UserZoomedX;

            // Using suspendable, recalculate visible range to avoid recalculating auto range (for speed)
            using (((ISuspendable)ParentSurface).SuspendUpdates())
            {
                // Set min/max of XAxis to new range
                ParentSurface.XAxis.VisibleRange = RangeFactory.NewRange(newMin, newMax);
            }
        }

        /// <summary>
        /// Performs the zoom operation by applying the new range to the x-axis
        /// </summary>
        public void ZoomOut()
        {
            using (((ISuspendable)ParentSurface).SuspendUpdates())
            {
                // Let the axis do the zooming
                ParentSurface.XAxis.ZoomBy(ZoomFraction, ZoomFraction);
            }
        }

        /// <summary>
        /// Performs the zoom to full extents operation by taking all loaded data
        /// </summary>
        public void ZoomFull()
        {
            ((ISciChartController)ParentSurface).ZoomExtentsX();
            ((ISciChartController)ParentSurface).ZoomExtentsY();
            // The state is reset after zooming to extents, so a later horizontal rubber-band zoom
            // is again detected as a change from the unzoomed state.
            ParentSurface.ZoomState = ZoomStates.UnzoomedX;
        }
    }
}
