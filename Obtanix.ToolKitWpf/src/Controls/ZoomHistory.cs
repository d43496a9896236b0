/*
 * Keeps an undo stack of chart zoom snapshots for a SciChart surface. Save records every X and Y
 * axis VisibleRange, keyed by AxisKey, together with the surface's ZoomState. Undo pops snapshots
 * until it finds one whose horizontal span is not narrower than the current view. It then restores
 * the horizontal range re-centred on the current view and kept inside the axis's maximum range,
 * restores each Y axis range by key, and finally the zoom state. The horizontal axis is assumed to
 * hold DateRange values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    public class ZoomHistory
    {
        private Stack<ZoomHistoryItem> _zoomHistoryItems;
        /// <summary>
        /// Only the X axis with this Id and horizontal flag is looked up on undo, and its ranges
        /// are cast to DateRange.
        /// </summary>
        private AxisKey _horizontalAxiskey = new AxisKey("DefaultAxisId", true);

        public ZoomHistory()
        {
            _zoomHistoryItems = new Stack<ZoomHistoryItem>();
        }

        public void Clear()
        {
            _zoomHistoryItems = new Stack<ZoomHistoryItem>();
        }

        public bool HasData => _zoomHistoryItems.Count > 0;

        public ZoomHistoryItem Pop()
        {
            // Stack.Pop throws InvalidOperationException when the stack is empty, so check HasData
            // first.
            return _zoomHistoryItems.Pop();
        }

        public bool Undo(ISciChartSurface sciChartSurface)
        {
            if (HasData)
            {
                // This may discard several snapshots before returning one.
                ZoomHistoryItem historyItem = GetZoomHistoryItem(sciChartSurface);
                if(historyItem == null)
                {
                    // The popped snapshot is already gone, so a failed undo still shortens the
                    // history.
                    return false;
                }
                // Range changes are made inside a suspended-update scope that ends before
                // ZoomState is assigned.
                using (sciChartSurface.SuspendUpdates())
                {
                    UndoHorizontalRange(sciChartSurface, historyItem);
                    foreach (IAxis axis in sciChartSurface.YAxes)
                    {
                        UndoVerticalRange(axis, historyItem);
                    }
                }
                sciChartSurface.ZoomState = historyItem.ZoomState;
                return true;
            }
            return false;
        }

        private ZoomHistoryItem GetZoomHistoryItem(ISciChartSurface sciChartSurface)
        {
            // The top item is removed whether or not it is then used.
            ZoomHistoryItem historyItem = _zoomHistoryItems.Pop();

            if (!historyItem.Ranges.ContainsKey(_horizontalAxiskey))
            {
                // A snapshot without the horizontal key ends the search, even if older snapshots
                // remain.
                return null;
            }
            DateRange currentVisibleHorizontalRange = (DateRange)sciChartSurface.XAxis.VisibleRange;
            DateRange historyHorizontalRange = (DateRange)historyItem.Ranges[_horizontalAxiskey];
            // Snapshots narrower than the current view are skipped recursively. For example, with
            // a 10-minute view and a 5-minute snapshot the difference is +300000 ms, so it is
            // skipped. A 1-hour snapshot gives a negative difference and is used.
            if ((currentVisibleHorizontalRange.Diff.TotalMilliseconds - historyHorizontalRange.Diff.TotalMilliseconds) > 0)
            {
                if (!HasData)
                {
                    return null;
                }
                return this.GetZoomHistoryItem(sciChartSurface);
            }
            return historyItem;

        }

        private void UndoHorizontalRange(ISciChartSurface sciChartSurface, ZoomHistoryItem zoomHistoryItem)
        {
            DateRange visibleRange = (DateRange)sciChartSurface.XAxis.VisibleRange;
            DateRange fullHorizontalRange = (DateRange)sciChartSurface.XAxis.GetMaximumRange();
            if (!zoomHistoryItem.Ranges.ContainsKey(_horizontalAxiskey))
            {
                return;
            }
            DateRange historyRange = (DateRange)zoomHistoryItem.Ranges[_horizontalAxiskey];
            // A saved span wider than the whole data range is restored exactly as saved, with no
            // re-centring.
            if(historyRange.Diff.Ticks > fullHorizontalRange.Diff.Ticks)
            {
                DateTime min = historyRange.Min;
                DateTime max = historyRange.Max;
                sciChartSurface.XAxis.VisibleRange = RangeFactory.NewRange(min, max);
                return;
            }
            DateRange newVisibleRange = this.GetCalculatedHorizontalRange(visibleRange, fullHorizontalRange, historyRange);
            sciChartSurface.XAxis.VisibleRange = RangeFactory.NewRange(newVisibleRange.Min, newVisibleRange.Max);
        }

        private DateRange GetCalculatedHorizontalRange(DateRange visibleRange, DateRange fullHorizontalRange,
            DateRange historyRange)
        {
            // This holds the current visible span, not the full range. The new range is centred on
            // the current view's midpoint.
            long fullHistoryTicks = visibleRange.Diff.Ticks;
            long historyTicks = historyRange.Diff.Ticks;

            // Example: with a view of 10:00–10:10 and a 20-minute history span, the midpoint is
            // 10:05, giving a new range of 9:55–10:15.
            DateTime newMinDate = visibleRange.Min.AddTicks(fullHistoryTicks / 2 - historyTicks / 2);
            DateTime newMaxDate = visibleRange.Min.AddTicks(fullHistoryTicks / 2 + historyTicks / 2);

            // Shifting right when past the start keeps the restored span unchanged.
            if (newMinDate < fullHorizontalRange.Min)
            {
                newMinDate = fullHorizontalRange.Min;
                newMaxDate = newMinDate.AddTicks(historyTicks);
            }
            // If the full range is 9:00–10:12, the 9:55–10:15 example is cut to end at 10:12. It
            // is then shifted left to 9:52 to keep 20 minutes, and clamped at the range start only
            // if that shift passes it.
            if (newMaxDate > fullHorizontalRange.Max)
            {
                newMaxDate = fullHorizontalRange.Max;
                if (newMaxDate.Ticks - newMinDate.Ticks < historyTicks)
                {
                    newMinDate = newMaxDate.AddTicks(-historyTicks);
                    if (newMinDate < fullHorizontalRange.Min)
                    {
                        newMinDate = fullHorizontalRange.Min;
                    }
                }
            }

            return new DateRange(newMinDate, newMaxDate);
        }

        private void UndoVerticalRange(IAxis axis, ZoomHistoryItem zoomHistoryItem)
        {
            // Vertical axes are matched by Id and orientation. An axis with no saved entry keeps
            // its current range.
            AxisKey key = new AxisKey(axis);
            if (zoomHistoryItem.Ranges.ContainsKey(key))
            {
                axis.VisibleRange = zoomHistoryItem.Ranges[key];
            }
        }

        public void Save(ISciChartSurface sciChartSurface)
        {
            var ranges = new Dictionary<AxisKey, IRange>();

            foreach (IAxis axis in sciChartSurface.XAxes)
            {
                AxisKey key = new AxisKey(axis);
                // Dictionary.Add throws ArgumentException if two axes produce the same key, that
                // is, the same Id and orientation.
                ranges.Add(key, axis.VisibleRange);
            }

            foreach (IAxis axis in sciChartSurface.YAxes)
            {
                AxisKey key = new AxisKey(axis);
                ranges.Add(key, axis.VisibleRange);
            }

            ZoomHistoryItem historyItem = new ZoomHistoryItem(ranges, sciChartSurface.ZoomState);

            _zoomHistoryItems.Push(historyItem);
        }

        /// <summary>
        /// Pushes a prebuilt snapshot, such as one taken earlier with Pop.
        /// </summary>
        public void Save(ZoomHistoryItem historyItem)
        {
            _zoomHistoryItems.Push(historyItem);
        }
    }


    /// <summary>
    /// A snapshot pairing each axis key's saved visible range with the surface zoom state.
    /// </summary>
    public class ZoomHistoryItem
    {
        public ZoomHistoryItem(Dictionary<AxisKey, IRange> ranges, ZoomStates zoomState)
        {
            this.Ranges = ranges;
            this.ZoomState = zoomState;
        }
        public Dictionary<AxisKey, IRange> Ranges { get; }
        public ZoomStates ZoomState { get; }
    }

    /// <summary>
    /// A dictionary key for an axis. Two keys count as equal when the hash codes of their "Id :
    /// flag" strings match, for example "DefaultAxisId : True".
    /// </summary>
    public class AxisKey
    {
        public string Id { get; }
        public bool IsHorizontalAxis { get; }

        public AxisKey(IAxis axis)
        {
            Id = axis.Id;
            IsHorizontalAxis = axis.IsHorizontalAxis;
        }

        public AxisKey(string id, bool isHorizontalAxis)
        {
            Id = id;
            IsHorizontalAxis = isHorizontalAxis;
        }

        public override string ToString()
        {
            return Id + " : " + IsHorizontalAxis;
        }

        public override bool Equals(object obj)
        {
            var other = obj as AxisKey;
            if (other == null)
            {
                return false;
            }

            return GetHashCode() == other.GetHashCode();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
