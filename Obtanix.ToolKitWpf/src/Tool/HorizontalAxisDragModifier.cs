/*
 * While the user drags the horizontal axis with the left button, the width of its visible range is
 * written into the bound TrendChartDescriptor's TimeSpan. Mouse down sets a flag, each move during
 * user zooming pushes the new span, and a left release clears the flag. TrendChartDescriptor must
 * be non-null before such a drag, because the move handler dereferences it.
 */
using System;
using System.Windows;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Core.Utility.Mouse;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    public class HorizontalAxisDragModifier : XAxisDragModifier
    {
        private bool _isUserChanging;

        public HorizontalAxisDragModifier()
        {
        }

        public TrendChartDescriptor TrendChartDescriptor
        {
            get => (TrendChartDescriptor)GetValue(TrendChartDescriptorProperty);
            set => SetValue(TrendChartDescriptorProperty, value);
        }

        /// <summary>
        /// The property is registered without metadata, so it stays null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty TrendChartDescriptorProperty =
            DependencyProperty.Register(nameof(TrendChartDescriptor), typeof(TrendChartDescriptor), typeof(HorizontalAxisDragModifier));

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);

            // Track whether left mouse button in use.
            _isUserChanging = e.MouseButtons == MouseButtons.Left;
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            base.OnModifierMouseMove(e);

            // The push happens only during user-driven zooming started with the left button.
            // CurrentAxis is filled in by the base handler that runs just above.
            if (_isUserChanging && CurrentAxis != null && ParentSurface.ZoomState == ZoomStates.UserZooming)
            {
                // The Ticks of the range difference become the span. For example, a Diff of
                // 3,000,000,000 ticks gives a TimeSpan of five minutes.
                TrendChartDescriptor.TimeSpan = new TimeSpan(((DateTime)CurrentAxis.VisibleRange.Diff).Ticks);
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            base.OnModifierMouseUp(e);

            // Second check catches right mouse button check from mouse down.
            if (e.MouseButtons == MouseButtons.Left)
            {
                // A right release leaves the flag alone. A right press has already set it to
                // false.
                _isUserChanging = false;
            }
        }
    }
}
