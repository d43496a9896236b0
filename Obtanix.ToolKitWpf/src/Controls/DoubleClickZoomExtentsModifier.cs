/*
 * On a mouse double-click, fits both axes to the full data extents and clears the chart's shared
 * zoom history. Double-click is therefore a reset rather than an undoable step.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Controls
{
	public class DoubleClickZoomExtentsModifier : ZoomExtentsModifier
	{
		public DoubleClickZoomExtentsModifier()
		{
			ExecuteOn = ExecuteOn.MouseDoubleClick;
		}

		private ChartViewModel ChartViewModel
		{
			get { return (ChartViewModel)this.DataContext; }
		}

		private ZoomHistory ZoomHistory
		{
			get { return this.ChartViewModel.ZoomHistory; }
		}

		public override void OnModifierDoubleClick(ModifierMouseArgs e)
		{
			// Both extents changes and the zoom state change are applied under one suspension, so
			// the surface redraws once.
			using (this.ParentSurface.SuspendUpdates())
			{
				this.ParentSurface.ZoomExtentsX();
				this.ParentSurface.ZoomExtentsY();

				this.ParentSurface.ZoomState = SciChart.Charting.Visuals.ZoomStates.UserZooming;
			}

			// Cleared after the zoom so that a following zoom-out cannot undo back past the full
			// view.
			this.ZoomHistory.Clear();
		}
	}
}
