using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Provides a modifier which allows you to edit the Y-value of a selected data-point of an
    /// <see cref="XyDataSeries&lt;TX, TY&gt;" />. Mouse grab the data-point and modify its value using the mouse, or
    /// change it with the up/down arrow keys. The left/right arrow keys move the selection to adjacent data-points.
    /// Values are kept within the write constraint of the data-point.
    /// </summary>
    internal class DataPointEditModifier : DataPointSelectionModifier
    {
        private PointEditInfo _pointBeingEdited;
        private IRenderableSeries _selectedSeries;
        private const double CoarseIncrementPercentage = 10;
        private const double FineIncrementPercentage = 1;



        /// <summary>
        /// Initializes a new instance of the <see cref="DataPointEditModifier"/> class
        /// </summary>
        public DataPointEditModifier()
        {
            SelectedPointMarkers.CollectionChanged += SelectedPointMarkers_CollectionChanged;
        }

        public Func<uint, IWriteConstraint> GetWriteConstraint
        {
            get => (Func<uint, IWriteConstraint>)GetValue(GetWriteConstraintProperty);
            set => SetValue(GetWriteConstraintProperty, value);
        }

        public Action<uint> DisplayWriteConstraint
        {
            get => (Action<uint>)GetValue(DisplayWriteConstraintProperty);
            set => SetValue(DisplayWriteConstraintProperty, value);
        }

        public Action ClearWriteConstraint
        {
            get => (Action)GetValue(ClearWriteConstraintProperty);
            set => SetValue(ClearWriteConstraintProperty, value);
        }

        public bool AllowEdit
        {
            get => (bool)GetValue(AllowEditProperty);
            set => SetValue(AllowEditProperty, value);
        }

        /// <summary>
        /// Called when a Mouse Down event occurs on this <see cref="DataPointEditModifier" />
        /// </summary>
        /// <param name="e">The <see cref="ModifierMouseArgs" /> instance containing the event data</param>
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // Calling the base mouse-up right after mouse-down completes the selection click at
            // once, so SelectedPointMarkers already holds the point just clicked before the hit
            // test below.
            base.OnModifierMouseDown(e);
            base.OnModifierMouseUp(e);

            if (!AllowEdit || SelectedPointMarkers.Count == 0)
            {
                e.Handled = false;
                return;
            }

            IRenderableSeries editSeries = SelectedPointMarkers[0].RenderableSeries;
            Point mousePoint = GetPointRelativeTo(e.MousePoint, ModifierSurface);

            // The hit test uses an 8-pixel radius around the mouse, so a press slightly off the
            // marker still grabs the point.
            SciChart.Charting.Visuals.RenderableSeries.HitTestInfo hitInfo =
                editSeries.HitTestProvider.HitTest(mousePoint, 8);

            if (hitInfo.IsHit)
            {
                int dataSeriesIndex = hitInfo.DataSeriesIndex;

                _pointBeingEdited =
                    new PointEditInfo
                        { HitTestInfo = hitInfo, IndexOfDataSeries = dataSeriesIndex, DataSeries = editSeries.DataSeries };
            }

            // The series is stored even when nothing was hit; mouse-move only reads it while
            // _pointBeingEdited is set, so a press that misses starts no drag.
            _selectedSeries = editSeries;
        }

        /// <summary>
        /// Called when a MouseMove event occurs on this <see cref="DataPointEditModifier" />
        /// </summary>
        /// <param name="e">The <see cref="ModifierMouseArgs" /> instance containing the event data</param>
        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            base.OnModifierMouseMove(e);

            // Moves below the bottom of the modifier surface are ignored, so the value stops
            // changing once the pointer leaves the chart downward.
            if (_pointBeingEdited == null || e.MousePoint.Y > ModifierSurface.ActualHeight)
            {
                e.Handled = false;
                return;
            }

            // The range is widened before the Y value is converted, so the drag keeps going past
            // the top or bottom edge.
            IncreaseTheRange(e.MousePoint);
            double dataValue =
                _selectedSeries.YAxis.GetCurrentCoordinateCalculator().GetDataValue(e.MousePoint.Y);

            ChangePoint(_pointBeingEdited.DataSeries, _pointBeingEdited.IndexOfDataSeries, dataValue);
        }

        private void IncreaseTheRange(Point mousePoint)
        {
            if (YAxis is NumericAxis yAxis)
            {
                var visibleRange = yAxis.VisibleRange.AsDoubleRange();

                // The axis grows only while the last drag value stayed inside the write
                // constraint; once it is clamped, the axis stops widening.
                if (mousePoint.Y < yAxis.Margin.Top && _pointBeingEdited.IsWithinRange)
                {
                    using (ParentSurface.SuspendUpdates())
                    {
                        ParentSurface.YAxis.AutoRange = AutoRange.Never;
                        // Grows the maximum by 1%, with at least 0.01, so a maximum of zero or
                        // below still moves up. Example: a max of 50 becomes 50.5, and a max of -3
                        // becomes 0.01.
                        double newValue = Math.Max(visibleRange.Max * 1.01, 0.01);
                        visibleRange.SetMinMax(visibleRange.Min, newValue);
                    }
                }

                if (mousePoint.Y > yAxis.ActualHeight && _pointBeingEdited.IsWithinRange)
                {
                    using (ParentSurface.SuspendUpdates())
                    {
                        ParentSurface.YAxis.AutoRange = AutoRange.Never;
                        // Grows the minimum by 1%, with at most -0.01. Example: a min of -20
                        // becomes -20.2, and a min of 5 becomes -0.01.
                        double newValue = Math.Min(visibleRange.Min * 1.01, -0.01);
                        visibleRange.SetMinMax(newValue, visibleRange.Max);
                    }
                }
            }
        }

        /// <summary>
        /// The keyboard variant widens the axis only as far as needed to show value, with 1%
        /// headroom. Example: 120 above a max of 100 gives a new max of 121.2.
        /// </summary>
        private void IncreaseTheRange(double value)
        {
            if (YAxis is NumericAxis yAxis)
            {
                var visibleRange = yAxis.VisibleRange.AsDoubleRange();

                if (value > visibleRange.Max)
                {
                    using (ParentSurface.SuspendUpdates())
                    {
                        ParentSurface.YAxis.AutoRange = AutoRange.Never;
                        double newValue = Math.Max(value * 1.01, 0.01);
                        visibleRange.SetMinMax(visibleRange.Min, newValue);
                    }
                }

                if (value < visibleRange.Min)
                {
                    using (ParentSurface.SuspendUpdates())
                    {
                        ParentSurface.YAxis.AutoRange = AutoRange.Never;
                        double newValue = Math.Min(value * 1.01, -0.01);
                        visibleRange.SetMinMax(newValue, visibleRange.Max);
                    }
                }
            }
        }

        /// <summary>
        /// The value written is always clamped into the point's write constraint. IsWithinRange
        /// records whether clamping happened, and the mouse-driven axis growth depends on that
        /// flag.
        /// </summary>
        private void ChangePoint(IDataSeries series, int index, double yValue)
        {
            // The data series index doubles as the constraint index, so this assumes the index is
            // never negative.
            var writeConstraint = GetWriteConstraint.Invoke((uint)index);

            double minValue = writeConstraint.Minimum.AsDouble();
            double maxValue = writeConstraint.Maximum.AsDouble();

            if (yValue < minValue)
            {
                series.YValues[index] = minValue;
                _pointBeingEdited.IsWithinRange = false;
            }
            else if (yValue > maxValue)
            {
                series.YValues[index] = maxValue;
                _pointBeingEdited.IsWithinRange = false;
            }
            else
            {
                series.YValues[index] = yValue;
                _pointBeingEdited.IsWithinRange = true;
            }

            // RangeMode.None redraws without auto-ranging, so the axis does not jump while
            // dragging.
            series.InvalidateParentSurface(RangeMode.None);
        }

        /// <summary>
        /// Called when a MouseUp event occurs on this <see cref="DataPointEditModifier" />
        /// </summary>
        /// <param name="e">The <see cref="ModifierMouseArgs" /> instance containing the event data</param>
        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (_pointBeingEdited == null)
            {
                e.Handled = false;
                return;
            }

            int dataSeriesIndex = _pointBeingEdited.IndexOfDataSeries;

            // Values set during the drag go straight into YValues. Calling Update with the same
            // value at mouse-up raises the series change, so only the final value is reported.
            if (_pointBeingEdited.DataSeries is XyDataSeries<double, double> ds)
            {
                double yValue = ds.YValues[dataSeriesIndex];
                ds.Update(dataSeriesIndex, yValue);
            }

            _selectedSeries = null;
            _pointBeingEdited = null;
        }

        /// <summary>
        /// Called when a KeyDown event occurs on this <see cref="DataPointEditModifier" />
        /// </summary>
        /// <param name="e">The <see cref="ModifierKeyArgs" /> instance containing the event data</param>
        public override void OnModifierKeyDown(ModifierKeyArgs e)
        {
            base.OnModifierKeyDown(e);

            // Keyboard editing needs exactly one selected point. With several selected, the arrow
            // keys are left to the base modifier.
            if (SelectedPointMarkers.Count != 1)
                return;

            if (!(SelectedPointMarkers[0].DataSeries is XyDataSeries<double, double> ds))
                return;

            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
                // The index is found by X value, so if two points share an X value, the first one
                // is always edited.
                int index = ds.XValues.IndexOf((double)SelectedPointMarkers[0].XValue);

                var writeConstraint = GetWriteConstraint.Invoke((uint)index);

                double minValue = writeConstraint.Minimum.AsDouble();
                double maxValue = writeConstraint.Maximum.AsDouble();

                double newValue;
                // Ctrl gives a fine step of 1%; otherwise the step is 10% of the current value.
                double incrementPercentage =
                    e.Modifier == MouseModifier.Ctrl ? FineIncrementPercentage : CoarseIncrementPercentage;
                if (e.Key == Key.Up)
                    newValue = Increment(ds.YValues[index], incrementPercentage);
                else
                    newValue = Decrement(ds.YValues[index], incrementPercentage);

                // The clamp comes before the range check, so the axis only grows to show values
                // the constraint allows.
                if (newValue < minValue)
                    newValue = minValue;
                else if (newValue > maxValue)
                    newValue = maxValue;

                IncreaseTheRange(newValue);
                ds.Update(index, newValue);
            }
            else if (e.Key == Key.Left)
            {
                e.Handled = true;
                int index = ds.XValues.IndexOf((double)SelectedPointMarkers[0].XValue);
                if (index > 0)
                {
                    // Note: Must do this or multiple points at same X selected
                    // This is because when we auto-reselect updated point, we are by XValue
                    IRenderableSeries renderableSeries = SelectedPointMarkers[0].RenderableSeries;
                    // The selection moves by index to the neighbouring point; at either end of the
                    // series the key is consumed and nothing changes.
                    DeselectAllPointMarkers();

                    var selection = new DataPointInfo(index - 1, renderableSeries);
                    selection.DataPointMetadata.IsSelected = true;
                    SelectedPointMarkers.Add(selection);
                    ds.InvalidateParentSurface(RangeMode.None);
                }
            }
            else if (e.Key == Key.Right)
            {
                e.Handled = true;
                int index = ds.XValues.IndexOf((double)SelectedPointMarkers[0].XValue);
                if (index < ds.Count - 1)
                {
                    // Note: Must do this or multiple points at same X selected
                    // This is because when we auto-reselect updated point, we are by XValue
                    IRenderableSeries renderableSeries = SelectedPointMarkers[0].RenderableSeries;
                    DeselectAllPointMarkers();

                    var selection = new DataPointInfo(index + 1, renderableSeries);
                    selection.DataPointMetadata.IsSelected = true;
                    SelectedPointMarkers.Add(selection);
                    ds.InvalidateParentSurface(RangeMode.None);
                }
            }
        }

        /// <summary>
        /// Increments the value by the specified percentage of its current value.
        /// </summary>
        /// <param name="value">The starting value</param>
        /// <param name="incrementPercentage">The percentage of the current value to increment it by.</param>
        /// <example>
        /// Increment(25.0, 10.0); // increments by 10% of the current value return 25.0*1.10 = 27.5.
        /// </example>
        public double Increment(double value, double incrementPercentage)
        {
            // The multiplier's sign is flipped for negative values, so Up always raises the value.
            // Example: -25 at 10% gives -25 * 0.9 = -22.5.
            double adjustedIncrement = value >= 0? 1: -1;
            adjustedIncrement = Math.Abs(adjustedIncrement + (incrementPercentage / 100));
            // Values in the band from -0.2 to 0.2 move by a fixed 0.05, because a percentage step
            // near zero would stall. Example: 0 becomes 0.05.
            if (value< -0.2 || value>0.2)
            {
                return value * adjustedIncrement;
            }
            return value + 0.05;
        }

        /// <summary>
        /// Decrements the value by the specified percentage of its current value.
        /// </summary>
        /// <param name="value">The starting value</param>
        /// <param name="decrementPercentage">The percentage of the current value to decrement it by.</param>
        /// <example>
        /// Decrement(25.0, 10.0); // decrements by 10% of the current value return 25.0*0.90 = 22.5.
        /// </example>
        public double Decrement(double value, double decrementPercentage)
        {
            // The same sign rule applies here, so Down always lowers a negative value. Example:
            // -25 at 10% gives -25 * 1.1 = -27.5.
            double adjustedDecrement = value >= 0 ? 1 : -1;
            adjustedDecrement = Math.Abs(adjustedDecrement - (decrementPercentage / 100));
            // Inside the band from -0.2 to 0.2, the value drops by a fixed 0.05. Example: 0.1
            // becomes 0.05.
            if (value < -0.2 || value > 0.2)
            {
                return value * adjustedDecrement;
            }
            return value - 0.05;
        }

        private void SelectedPointMarkers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The limits are shown only when exactly one point is selected and a display callback
            // is set; any other selection state clears them.
            if (SelectedPointMarkers.Count == 1)
                if (SelectedPointMarkers[0].DataSeries is XyDataSeries<double, double> xyds)
                    if (DisplayWriteConstraint != null)
                    {
                        DisplayWriteConstraint.Invoke(
                            (uint)xyds.XValues.IndexOf((double)SelectedPointMarkers[0].XValue));
                        return;
                    }

            ClearWriteConstraint?.Invoke();
        }

        public static readonly DependencyProperty GetWriteConstraintProperty =
            DependencyProperty.Register(
                nameof(GetWriteConstraint),
                typeof(Func<uint, IWriteConstraint>),
                typeof(DataPointEditModifier));

        public static readonly DependencyProperty DisplayWriteConstraintProperty =
            DependencyProperty.Register(
                nameof(DisplayWriteConstraint),
                typeof(Action<uint>),
                typeof(DataPointEditModifier));

        public static readonly DependencyProperty ClearWriteConstraintProperty =
            DependencyProperty.Register(
                nameof(ClearWriteConstraint),
                typeof(Action),
                typeof(DataPointEditModifier));

        public static readonly DependencyProperty AllowEditProperty =
            DependencyProperty.Register(
                nameof(AllowEdit),
                typeof(bool),
                typeof(DataPointEditModifier),
                new PropertyMetadata(true));



        /// <summary>
        /// Private class which stores hit-test info on the current point being edited
        /// </summary>
        private class PointEditInfo
        {
            /// <summary>
            /// Starts true so the first drag can widen the axis before ChangePoint has run once.
            /// </summary>
            public bool IsWithinRange = true;
            public SciChart.Charting.Visuals.RenderableSeries.HitTestInfo HitTestInfo;
            public int IndexOfDataSeries;
            public IDataSeries DataSeries;
        }
    }
}
