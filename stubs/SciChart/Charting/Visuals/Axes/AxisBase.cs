// Stand-in for SciChart.Charting.Visuals.Axes.AxisBase (not served): the state of an axis that 009
// reads and sets. Its DataRange comes from the series of its surface that use its Id; nothing is drawn.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public abstract class AxisBase : Control, IAxis
    {
        internal const string DefaultAxisId = "DefaultAxisId";

        protected AxisBase()
        {
            Id = DefaultAxisId;
        }

        public string Id { get; set; }

        /// <summary>The XAML name of <see cref="Id"/>.</summary>
        public string AxisId
        {
            get { return Id; }
            set { Id = value; }
        }

        public bool IsHorizontalAxis { get; internal set; }

        internal SciChartSurface ParentSurface { get; set; }

        public IRange VisibleRange { get; set; }

        public AutoRange AutoRange { get; set; }

        public ILabelProvider LabelProvider { get; set; }

        public ITickProvider TickProvider { get; set; }

        public Style TickLabelStyle { get; set; }

        public IRange DataRange
        {
            get
            {
                if (ParentSurface == null || ParentSurface.RenderableSeries == null)
                {
                    return null;
                }

                var ranges = ParentSurface.RenderableSeries
                    .Where(series => series.DataSeries != null && series.DataSeries.Count > 0)
                    .Where(series => (IsHorizontalAxis ? series.XAxisId : series.YAxisId) == Id)
                    .Select(series => IsHorizontalAxis ? series.DataSeries.XRange : series.DataSeries.YRange)
                    .ToList();
                if (ranges.Count == 0)
                {
                    return null;
                }

                IComparable min = ranges.Select(range => range.Min).Min();
                IComparable max = ranges.Select(range => range.Max).Max();
                return RangeFactory.NewRange(min, max);
            }
        }

        /// <summary>
        /// Returns the bare data extent with no GrowBy margin, unlike SciChart, whose maximum range
        /// includes the axis's GrowBy.
        /// </summary>
        public IRange GetMaximumRange()
        {
            return DataRange ?? VisibleRange;
        }

        public void ZoomBy(double minFraction, double maxFraction)
        {
            if (VisibleRange != null)
            {
                VisibleRange = Widen(VisibleRange, minFraction, maxFraction);
            }
        }

        /// <summary>
        /// A new calculator is built on every call from the current VisibleRange and the control's
        /// actual size, rather than kept from the last render as in SciChart. Before layout that
        /// size is 0, so every pixel maps to the range minimum.
        /// </summary>
        public ICoordinateCalculator<double> GetCurrentCoordinateCalculator()
        {
            DoubleRange range = VisibleRange.AsDoubleRange();
            return new LinearCoordinateCalculator(range.Min, range.Max, IsHorizontalAxis ? ActualWidth : ActualHeight, IsHorizontalAxis);
        }

        /// <summary>The pixel at which the value (a DateTime by its ticks) lies on the axis.</summary>
        internal double GetCoordinate(IComparable dataValue)
        {
            double value = dataValue is DateTime date ? date.Ticks : Convert.ToDouble(dataValue, CultureInfo.InvariantCulture);
            return ((LinearCoordinateCalculator)GetCurrentCoordinateCalculator()).GetCoordinate(value);
        }

        private static IRange Widen(IRange range, double minFraction, double maxFraction)
        {
            if (range is DateRange dateRange)
            {
                long ticks = dateRange.Diff.Ticks;
                return new DateRange(dateRange.Min.AddTicks(-(long)(ticks * minFraction)), dateRange.Max.AddTicks((long)(ticks * maxFraction)));
            }

            DoubleRange doubleRange = range.AsDoubleRange();
            double diff = doubleRange.Max - doubleRange.Min;
            return new DoubleRange(doubleRange.Min - diff * minFraction, doubleRange.Max + diff * maxFraction);
        }
    }

    public class NumericAxis : AxisBase
    {
    }

    public class DateTimeAxis : AxisBase
    {
    }
}
