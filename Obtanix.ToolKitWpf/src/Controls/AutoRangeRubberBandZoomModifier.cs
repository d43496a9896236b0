/*
 * Rubber-band zoom that can be limited to one axis by a modifier key: Ctrl with the left button
 * held zooms X only, Shift zooms Y only, anything else zooms both. The direction is re-evaluated
 * on mouse down and on every key down and key up. The mouse-down, move and up handlers rewrite the
 * mouse point before handing it to the base modifier, so the band spans the full height for X
 * zooms or the full width for Y zooms. PerformZoom first saves the current state in the
 * ZoomHistory of the ChartViewModel found in DataContext, then zooms with surface updates
 * suspended.
 */
using System.Collections.ObjectModel;
using System.Windows;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Core.Framework;
using SciChart.Charting;
using System.Windows.Input;
using SciChart.Core.Utility.Mouse;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.ViewModels;
using SciChart.Charting.Visuals.Axes;

namespace Obtanix.ToolKitWpf.Controls
{
    public class AutoRangeRubberBandZoomModifier : RubberBandXyZoomModifier
    {
        /// <summary>
        /// Defaults to zooming both axes until a mouse or key event sets a direction.
        /// </summary>
        public static readonly DependencyProperty XyDirectionProperty 
             = DependencyProperty.Register("XyDirection", typeof(XyDirection), typeof(AutoRangeRubberBandZoomModifier), new PropertyMetadata(XyDirection.XYDirection));

        public static readonly DependencyProperty YAxisViewModelsProperty = DependencyProperty.Register("YAxisViewModels", typeof(ObservableCollection<BaseVerticalAxisViewModel>), typeof(AutoRangeRubberBandZoomModifier));

        /// <summary>
        /// PerformZoom relies on DataContext being a ChartViewModel; the cast is unchecked.
        /// </summary>
        private ChartViewModel ChartViewModel
        {
            get { return (ChartViewModel)DataContext; }
        }

        private ZoomHistory ZoomHistory
        {
            get { return ChartViewModel.ZoomHistory; }
        }


        public XyDirection XyDirection
        {
            get { return (XyDirection)GetValue(XyDirectionProperty); }
            set { SetValue(XyDirectionProperty, value); }
        }

        public ObservableCollection<BaseVerticalAxisViewModel> YAxisViewModels
        {
            get { return (ObservableCollection<BaseVerticalAxisViewModel>)GetValue(YAxisViewModelsProperty); }
            set { SetValue(YAxisViewModelsProperty, value); }
        }

        /// <summary>
        /// Ctrl and Shift only pick a single axis while the left button is held; every other
        /// combination falls back to both axes.
        /// </summary>
        void CheckKeyboardModifier(MouseModifier mouseModifier)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && mouseModifier == MouseModifier.Ctrl)
            {
                XyDirection = XyDirection.XDirection;
            }
            else if (Mouse.LeftButton == MouseButtonState.Pressed && mouseModifier == MouseModifier.Shift)
            {
                XyDirection = XyDirection.YDirection;
            }
            else
            {
                XyDirection = XyDirection.XYDirection;
            }
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            //Determine what key is being pressed
            CheckKeyboardModifier(e.Modifier);

            Rect modifierSurfaceBounds = ModifierSurface.GetBoundsRelativeTo(ModifierSurface);

            switch (this.XyDirection)
            {
                case XyDirection.XDirection:
                    // For X-only zooms the start is pinned to the bottom edge, moves to the top
                    // and the release to y = 0, so the band covers the full height and only the X
                    // range matters.
                    e.MousePoint = new Point(e.MousePoint.X, modifierSurfaceBounds.Bottom); 
                    break;
                case XyDirection.YDirection:
                    // The left axis area width is added only when the parent is a SciChartSurface
                    // whose left axis area has a measured width; otherwise 0 is added.
                    double yAxisWidth = 0.0;
                    if ((ParentSurface is SciChartSurface) && ((ParentSurface as SciChartSurface).AxisAreaLeft != null) &&
                        (!double.IsNaN((ParentSurface as SciChartSurface).AxisAreaLeft.ActualWidth)))
                        yAxisWidth = (ParentSurface as SciChartSurface).AxisAreaLeft.ActualWidth;
                    // For example, with a right edge at 600 and a left axis area 50 wide, the
                    // start point becomes x = 650; moves and release are pinned to the left edge.
                    e.MousePoint = new Point(modifierSurfaceBounds.Right + yAxisWidth, e.MousePoint.Y); 
                    break;
            }
            base.OnModifierMouseDown(e);
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            Rect modifierSurfaceBounds = ModifierSurface.GetBoundsRelativeTo(ModifierSurface);
            switch(this.XyDirection)
            {
                case XyDirection.XDirection:
                    e.MousePoint = new Point(e.MousePoint.X, 0); 
                    break;
                case XyDirection.YDirection:
                    e.MousePoint = new Point(modifierSurfaceBounds.Left, e.MousePoint.Y);
                    break;
            }
            base.OnModifierMouseUp(e);
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            Rect modifierSurfaceBounds = ModifierSurface.GetBoundsRelativeTo(ModifierSurface);
            switch (this.XyDirection)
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

        public override void OnModifierKeyDown(ModifierKeyArgs e)
        {
            // Refreshing on key events lets pressing or releasing Ctrl or Shift mid-drag change
            // how later move and release points are pinned.
            CheckKeyboardModifier(e.Modifier);
            base.OnModifierKeyDown(e);
        }

        public override void OnModifierKeyUp(ModifierKeyArgs e)
        {
            CheckKeyboardModifier(e.Modifier);
            base.OnModifierKeyDown(e);
        }
      
        public override void PerformZoom(Point startPoint, Point endPoint)
        {
            // The ZoomHistory needs to be available
            ZoomHistory.Save(ParentSurface);

            if (XyDirection == XyDirection.XDirection)
            {
                // Y-only zooms are not flagged here; they depend only on the rewritten mouse
                // points.
                IsXAxisOnly = true;
            }

            // Suspending updates lets the surface redraw once after the zoom instead of during it.
            using (ParentSurface.SuspendUpdates())
            {
                base.PerformZoom(startPoint, endPoint);
            }

            // Cleared after each zoom so the next one is not restricted to X unless Ctrl is held
            // again.
            IsXAxisOnly = false;
        }
    }
}
