/*
 * Mouse-wheel zoom restricted to the time axis. Before a plain wheel step, with no key held, it
 * saves the surface state to the chart's shared zoom history so the step can be undone.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Controls
{
	public class HorizontalMouseWheelZoomModifier : MouseWheelZoomModifier
	{
		public HorizontalMouseWheelZoomModifier()
		{
			this.ActionType = ActionType.Zoom;
			this.XyDirection = XyDirection.XDirection;
		}

		private ChartViewModel ChartViewModel
		{
			get { return (ChartViewModel)this.DataContext; }
		}

		private ZoomHistory ZoomHistory
		{
			get { return this.ChartViewModel.ZoomHistory; }
		}

		public override void OnModifierMouseWheel(ModifierMouseArgs e)
		{
			if (e.Modifier == MouseModifier.None)
			{
				// Wheel steps with Shift, Ctrl or another key are still zoomed by the base class,
				// but are not recorded.
				this.ZoomHistory.Save(this.ParentSurface);
			}

			base.OnModifierMouseWheel(e);
		}
	}
}
