/*
 * Drags the time axis and records each drag start in the chart's shared zoom history. While the
 * left button drags and the surface is in the UserZooming state, it writes the visible time width
 * into TrendOptions.TimeSpan. The view model is read from DataContext, which must be a
 * ChartViewModel.
 */
using Obtanix.ToolKit;
using SciChart.Charting.ChartModifiers;
using Obtanix.ToolKitWpf.ViewModels;
using System;
using System.Windows;

namespace Obtanix.ToolKitWpf.Controls
{
	public class HorizontalAxisDragModifier : XAxisDragModifier
	{
		public static readonly DependencyProperty TrendOptionsProperty =
			DependencyProperty.Register("TrendOptions", typeof(ITrendOptions), typeof(HorizontalAxisDragModifier));

		/// <summary>
		/// True from a left-button press until left-button release. It limits the TimeSpan update
		/// to left drags.
		/// </summary>
		private bool _isUserChanging;

		private ChartViewModel ChartViewModel
		{
			get { return (ChartViewModel)this.DataContext; }
		}

		private ZoomHistory ZoomHistory
		{
			get { return this.ChartViewModel.ZoomHistory; }
		}

		public ITrendOptions TrendOptions
		{
			get { return (ITrendOptions)this.GetValue(TrendOptionsProperty); }
			set { this.SetValue(TrendOptionsProperty, value); }
		}

		public override void OnModifierMouseDown(SciChart.Core.Utility.Mouse.ModifierMouseArgs e)
		{
			// Saved before the base handler runs, and for any mouse button, so the state from
			// before the drag can be undone.
			this.ZoomHistory.Save(this.ParentSurface);

			base.OnModifierMouseDown(e);

			_isUserChanging = (e.MouseButtons == SciChart.Core.Utility.Mouse.MouseButtons.Left);
		}

		public override void OnModifierMouseMove(SciChart.Core.Utility.Mouse.ModifierMouseArgs e)
		{
			base.OnModifierMouseMove(e);

			if (_isUserChanging && (null != this.CurrentAxis) && (SciChart.Charting.Visuals.ZoomStates.UserZooming == this.ParentSurface.ZoomState))
			{
				// The range width comes back as a DateTime whose ticks are the width. For example,
				// 10:00 to 10:05 gives five minutes of ticks, and so a five-minute TimeSpan.
				this.TrendOptions.TimeSpan = new TimeSpan(((DateTime)this.CurrentAxis.VisibleRange.Diff).Ticks);
			}
		}

		public override void OnModifierMouseUp(SciChart.Core.Utility.Mouse.ModifierMouseArgs e)
		{
			base.OnModifierMouseUp(e);

			if (e.MouseButtons == SciChart.Core.Utility.Mouse.MouseButtons.Left)
			{
				_isUserChanging = false;
			}
		}
	}
}
