/*
 * While the user drags the vertical axis with the left button, its visible range is copied into
 * the plot's ScaleHigh and ScaleLow. The flag logic is the same as in the horizontal drag
 * modifier: set on a left press, checked on move, cleared on a left release.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Core.Utility.Mouse;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    public class VerticalAxisDragModifier : YAxisDragModifier
    {
        private readonly Plot _plot;
        private bool _isUserChanging;

        public VerticalAxisDragModifier(Plot plot)
        {
            _plot = plot;
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);

            // Track whether left mouse button in use.
            _isUserChanging = e.MouseButtons == MouseButtons.Left;
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            base.OnModifierMouseMove(e);

            // Copying happens only in user-driven zooming. CurrentAxis is set by the base move
            // handler called just before.
            if (_isUserChanging && CurrentAxis != null && ParentSurface.ZoomState == ZoomStates.UserZooming)
            {
                // The range bounds are unboxed as double and narrowed to float, so they can lose
                // precision. High is written before low on every move.
                _plot.ScaleHigh = (float)(double)CurrentAxis.VisibleRange.Max;
                _plot.ScaleLow = (float)(double)CurrentAxis.VisibleRange.Min;
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            base.OnModifierMouseUp(e);

            // Second check catches right mouse button check from mouse down.
            if (e.MouseButtons == MouseButtons.Left)
            {
                // A right release leaves the flag as is. A right press already cleared it on mouse
                // down.
                _isUserChanging = false;
            }
        }
    }
}
