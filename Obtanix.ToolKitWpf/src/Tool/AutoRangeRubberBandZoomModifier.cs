using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Rubber-band zoom that can be locked to one axis by a modifier key held with the left button,
    /// and that stops auto-ranging of vertical axes once the user has zoomed horizontally.
    /// </summary>
    public class AutoRangeRubberBandZoomModifier : RubberBandXyZoomModifier
    {
        #region XyDirection

        public XyDirection XyDirection
        {
            get { return (XyDirection) GetValue(XyDirectionProperty); }
            set { SetValue(XyDirectionProperty, value); }
        }

        /// <summary>
        /// Defaults to XYDirection, so a drag without Ctrl or Alt zooms both axes.
        /// </summary>
        public static readonly DependencyProperty XyDirectionProperty =
            DependencyProperty.Register("XyDirection", typeof (XyDirection), typeof (AutoRangeRubberBandZoomModifier),
                new PropertyMetadata(XyDirection.XYDirection));

        #endregion

        #region YAxisViewModels

        public static readonly DependencyProperty YAxisViewModelsProperty =
            DependencyProperty.Register("YAxisViewModels", typeof (ObservableCollection<BaseVerticalAxisViewModel>),
                typeof (AutoRangeRubberBandZoomModifier));

        public ObservableCollection<BaseVerticalAxisViewModel> YAxisViewModels
        {
            get { return (ObservableCollection<BaseVerticalAxisViewModel>) GetValue(YAxisViewModelsProperty); }
            set { SetValue(YAxisViewModelsProperty, value); }
        }

        #endregion

        /// <summary>
        /// Checks the keyboard modifier.
        /// </summary>
        /// <param name="mouseModifier">The mouse modifier.</param>
        private void CheckKeyboardModifier(MouseModifier mouseModifier)
        {
            // The direction is chosen only while the left button is held: Ctrl restricts to X, Alt
            // to Y, anything else resets to both. Key-up events therefore also clear the lock.
            if ((Mouse.LeftButton == MouseButtonState.Pressed) && mouseModifier == MouseModifier.Ctrl)
            {
                XyDirection = XyDirection.XDirection;
            }
            else if ((Mouse.LeftButton == MouseButtonState.Pressed) && mouseModifier == MouseModifier.Alt)
            {
                XyDirection = XyDirection.YDirection;
            }
            else
            {
                XyDirection = XyDirection.XYDirection;
            }
        }

        /// <summary>
        /// Called directly by parent <see cref="T:SciChart.Charting.Visuals.SciChartSurface" /> when a linked mouse event occurs. In this case when the mouse button is down
        /// </summary>
        /// <param name="e">The <see cref="T:SciChart.Core.Utility.Mouse.ModifierMouseArgs" /> containing the event data</param>
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // The direction must be settled before the start point is clamped, because the
            // clamping below depends on it.
            CheckKeyboardModifier(e.Modifier);

            // For the X lock, the start point is pinned to the bottom edge and the move point to
            // the top edge, so the band always spans the full height whatever the mouse's Y.
            var modifierSurfaceBounds = ModifierSurface.GetBoundsRelativeTo(ModifierSurface);

            switch (XyDirection)
            {
                case XyDirection.XDirection:
                    e.MousePoint = new Point(e.MousePoint.X, modifierSurfaceBounds.Bottom);
                    break;
                case XyDirection.YDirection:
                    // For the Y lock, the start point is pushed past the right edge by the width
                    // of the left axis area, so the band spans the full plot width. The width
                    // stays 0 when the surface is not a SciChartSurface, has no left axis area or
                    // reports NaN.
                    double yAxisWidth = 0.0;
                    if (ParentSurface is SciChartSurface && (ParentSurface as SciChartSurface).AxisAreaLeft != null && !Double.IsNaN((ParentSurface as SciChartSurface).AxisAreaLeft.ActualWidth))
                    {
                        yAxisWidth = (ParentSurface as SciChartSurface).AxisAreaLeft.ActualWidth;
                    }
                    e.MousePoint = new Point(modifierSurfaceBounds.Right + yAxisWidth, e.MousePoint.Y);
                    break;
            }
            base.OnModifierMouseDown(e);
        }

        /// <summary>
        /// Called directly by parent <see cref="T:SciChart.Charting.Visuals.SciChartSurface" /> when a linked mouse event occurs. In this case when the mouse button is up
        /// </summary>
        /// <param name="e">The <see cref="T:SciChart.Core.Utility.Mouse.ModifierMouseArgs" /> containing the event data</param>
        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            var modifierSurfaceBounds = ModifierSurface.GetBoundsRelativeTo(ModifierSurface);

            // The same args instance is edited and passed on, so the base class sees the clamped
            // point rather than the raw mouse position.
            switch (XyDirection)
            {
                case XyDirection.XDirection:
                    // The end point is pinned to the top edge (Y = 0) for the X lock and to the
                    // left edge for the Y lock. Together with the start point this gives a band
                    // covering the whole other axis.
                    e.MousePoint = new Point(e.MousePoint.X, 0);
                    break;
                case XyDirection.YDirection:
                    e.MousePoint = new Point(modifierSurfaceBounds.Left, e.MousePoint.Y);
                    break;
            }
            base.OnModifierMouseUp(e);
        }

        /// <summary>
        /// Called directly by parent <see cref="T:SciChart.Charting.Visuals.SciChartSurface" /> when a linked mouse event occurs.
        /// In this case the mouse is moving.
        /// </summary>
        /// <param name="e">The <see cref="T:SciChart.Core.Utility.Mouse.ModifierMouseArgs" /> containing the event data</param>
        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            var modifierSurfaceBounds = ModifierSurface.GetBoundsRelativeTo(ModifierSurface);

            switch (XyDirection)
            {
                case XyDirection.XDirection:
                    e.MousePoint = new Point(e.MousePoint.X, modifierSurfaceBounds.Top);
                    break;
                case XyDirection.YDirection:
                    e.MousePoint = new Point(modifierSurfaceBounds.Left, e.MousePoint.Y);
                    break;
            }

            base.OnModifierMouseMove(e);
        }

        /// <summary>
        /// Called directly by parent <see cref="T:SciChart.Charting.Visuals.SciChartSurface" /> when a keyboard event occurs.
        /// In this case the key has been pressed down
        /// </summary>
        /// <param name="e">The <see cref="T:SciChart.Core.Utility.Mouse.ModifierKeyArgs" /> containing the event data</param>
        public override void OnModifierKeyDown(ModifierKeyArgs e)
        {
            CheckKeyboardModifier(e.Modifier);
            base.OnModifierKeyDown(e);
        }

        /// <summary>
        /// Called directly by parent <see cref="T:SciChart.Charting.Visuals.SciChartSurface" /> when a keyboard event occurs.
        /// In this case the key has been released.
        /// </summary>
        /// <param name="e">The <see cref="T:SciChart.Core.Utility.Mouse.ModifierKeyArgs" /> containing the event data</param>
        public override void OnModifierKeyUp(ModifierKeyArgs e)
        {
            CheckKeyboardModifier(e.Modifier);
            base.OnModifierKeyUp(e);
        }

        /// <summary>
        /// After a horizontal-only zoom, every vertical axis that auto-ranges Always is switched to
        /// Never before the base zoom runs, so the Y range stays put instead of re-fitting.
        /// YAxisViewModels must be set at that point, because it is enumerated without a null
        /// check.
        /// </summary>
        public override void PerformZoom(Point startPoint, Point endPoint)
        {
            if (ParentSurface.ZoomState == ZoomStates.UserZoomedX)
            {
                foreach (BaseVerticalAxisViewModel bavm in YAxisViewModels)
                {
                    if (bavm.AutoRange == AutoRange.Always)
                    {
                        bavm.AutoRange = AutoRange.Never;
                    }
                }
            }
            base.PerformZoom(startPoint, endPoint);
        }
    }
}
