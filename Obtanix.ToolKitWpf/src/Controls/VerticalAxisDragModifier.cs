/*
 * Drags a plot's vertical axis and, during a left-button drag in the UserZooming state, writes the
 * axis's visible minimum and maximum back to the plot's ScaleLow and ScaleHigh. Dragging an axis
 * therefore rescales the plot it belongs to.
 */
using Obtanix.ToolKit.Tool;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Core.Utility.Mouse;

namespace Obtanix.ToolKitWpf.Controls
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

			// Only a left press starts writing back; left release stops it.
			_isUserChanging = (e.MouseButtons == MouseButtons.Left);
		}

		public override void OnModifierMouseMove(ModifierMouseArgs e)
		{
			base.OnModifierMouseMove(e);

			if (_isUserChanging && (null != this.CurrentAxis) && (ZoomStates.UserZooming == this.ParentSurface.ZoomState))
			{
				// The range values are unboxed as double, so the axis must be numeric, and they
				// are then narrowed to float for the plot.
				_plot.ScaleHigh = (float)(double)this.CurrentAxis.VisibleRange.Max;
				_plot.ScaleLow = (float)(double)this.CurrentAxis.VisibleRange.Min;
			}
		}

		public override void OnModifierMouseUp(ModifierMouseArgs e)
		{
			base.OnModifierMouseUp(e);

			if (e.MouseButtons == MouseButtons.Left)
			{
				_isUserChanging = false;
			}
		}
	}
}
