/*
 * Drives zoom in, zoom out and full zoom on the time axis for commands passed in through a
 * ZoomCommandsAdapter. Zoom in keeps the middle half of the visible range. Zoom out first undoes a
 * step from the chart's shared ZoomHistory, then fits to extents, then widens the range. Zoom full
 * fits both axes and clears the history. Every operation needs a ChartViewModel as DataContext and
 * a surface whose X axis uses DateRange values.
 */
using Obtanix.ToolKitWpf.ViewModels;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using System;
using System.Windows;

namespace Obtanix.ToolKitWpf.Controls
{
	public class TimeSpanZoomInOutModifier : ChartModifierBase
	{
		public static readonly DependencyProperty ZoomCommandsAdapterProperty =
			DependencyProperty.Register("ZoomCommandsAdapter", typeof(ZoomCommandsAdapter), typeof(TimeSpanZoomInOutModifier),
			new PropertyMetadata(new PropertyChangedCallback(ZoomCommandsChanged)));
		private const double ZoomFraction = 0.5;

		private ChartViewModel ChartViewModel
		{
			get { return (ChartViewModel)this.DataContext; }
		}

		private ZoomHistory ZoomHistory
		{
			get { return this.ChartViewModel.ZoomHistory; }
		}

		public ZoomCommandsAdapter ZoomCommandsAdapter
		{
			get { return (ZoomCommandsAdapter)GetValue(ZoomCommandsAdapterProperty); }
			set { SetValue(ZoomCommandsAdapterProperty, value); }
		}

		/// <summary>
		/// Detaches the old adapter before handing the new one this modifier's methods, so that
		/// only the current modifier answers commands.
		/// </summary>
		private static void ZoomCommandsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TimeSpanZoomInOutModifier modifier = d as TimeSpanZoomInOutModifier;

			ZoomCommandsAdapter oldAdapter = e.OldValue as ZoomCommandsAdapter;
			if (oldAdapter != null)
			{
				oldAdapter.ClearDelegates();
			}

			ZoomCommandsAdapter newAdapter = e.NewValue as ZoomCommandsAdapter;
			if (newAdapter != null)
			{
				newAdapter.SetZoomCommandDelegates(modifier.ZoomIn, modifier.ZoomOut, modifier.CanZoomOut, modifier.ZoomFull);
			}
		}

		private void ZoomIn()
		{
			// Saved before changing the range, so zoom out can restore it.
			this.ZoomHistory.Save(this.ParentSurface);

			DateRange range = (DateRange)this.ParentSurface.XAxis.VisibleRange;

			long ticks = range.Diff.Ticks;
			long ticksToClip = ticks / 2;

			// Keeps the middle half of the range. For example, 10:00 to 10:08 is 8 minutes,
			// ticksToClip is 4 minutes, newMin is 10:02 and newMax is 10:06.
			DateTime newMin = range.Min.AddTicks(ticksToClip / 2);
			DateTime newMax = newMin.AddTicks(ticksToClip);

			this.ParentSurface.ZoomState = ZoomStates.AtExtents;

			using (this.ParentSurface.SuspendUpdates())
			{
				this.ParentSurface.XAxis.VisibleRange = RangeFactory.NewRange(newMin, newMax);
			}
		}

		private bool CanZoomOut()
		{
			// Zoom out stays available while history can be undone, even when the view already
			// shows the full data.
			return (this.CanPerformZoomOutOperation() || this.CanUndo());
		}

		private bool CanZoomToExtents()
		{
			DateRange dataRange = (DateRange)this.ParentSurface.XAxis.DataRange;
			DateRange visibleRange = (DateRange)this.ParentSurface.XAxis.VisibleRange;

			// Data with no width cannot be fitted to.
			if ((dataRange.Max - dataRange.Min).TotalMilliseconds == 0.0)
			{
				return false;
			}

			// A gap of more than 1 ms at either end means the view is not at the extents. For
			// example, data from 09:00 to 11:00 viewed from 10:00 to 11:00 returns true.
			if ((visibleRange.Min - dataRange.Min).TotalMilliseconds > 1.0 ||
				(dataRange.Max - visibleRange.Max).TotalMilliseconds > 1.0)
			{
				return true;
			}

			return false;
		}

		private bool CanPerformZoomOutOperation()
		{
			if (null == this.ParentSurface?.XAxis)
			{
				return false;
			}

			IRange dataRange = this.ParentSurface.XAxis.DataRange;
			IRange visibleRange = this.ParentSurface.XAxis.VisibleRange;
			if (visibleRange == null || dataRange == null)
			{
				return false;
			}

			// In UserZooming, zooming out means fitting to extents, so it is possible only while
			// not already there. In other states it is always allowed.
			if (this.ParentSurface.ZoomState == ZoomStates.UserZooming)
			{
				if (this.CanZoomToExtents())
				{
					return true;
				}

				return false;
			}
			else
			{
				return true;
			}
		}

		private bool CanUndo()
		{
			return this.ZoomHistory.HasData;
		}

		private void ZoomOut()
		{
			// An undo that succeeds is the whole operation, and no range calculation follows.
			if (this.CanUndo() &&
				this.ZoomHistory.Undo(this.ParentSurface))
			{
				return;
			}

			// Verbose but simple algo to zoom out by 50% unless we hit against the upper or lower bound
			IRange dataRange = this.ParentSurface.XAxis.DataRange;
			IRange visibleRange = this.ParentSurface.XAxis.VisibleRange;

			// In UserZooming, zoom out fits horizontally only and leaves the vertical axes as they
			// are.
			if (this.ParentSurface.ZoomState == ZoomStates.UserZooming)
			{
				if (this.CanZoomToExtents())
				{
					this.ZoomToExtents(false);
				}

				return;
			}

			DateTime datavMin = (DateTime)visibleRange.Min;
			DateTime datavMax = (DateTime)visibleRange.Max;
			DateTime visibleRangeDiff = (DateTime)visibleRange.Diff;
			double result = visibleRangeDiff.Ticks * 2.0;
			// result / 2 equals the visible width, so the test range extends one full width past
			// each end. For example, 10:02 to 10:06 tests 09:58 to 10:10.
			DateTime newMin = new DateTime(datavMin.Ticks - (long)(result / 2));
			DateTime newMax = new DateTime(datavMax.Ticks + (long)(result / 2));

			if (newMin.CompareTo(dataRange.Min) < 0 || newMax.CompareTo(dataRange.Max) > 0)
			{
				// too far, just zoom to extents
				this.ZoomToExtents(false);
				return;
			}

			// Saved only when actually widening; the extents paths above return without saving.
			this.ZoomHistory.Save(this.ParentSurface);

			using (this.ParentSurface.SuspendUpdates())
			{
				this.ParentSurface.XAxis.ZoomBy(ZoomFraction, ZoomFraction);
			}
		}

		private void ZoomFull()
		{
			this.ZoomToExtents(true);
			// Clearing after the fit means zoom out cannot undo back into the previous view.
			this.ZoomHistory.Clear();
		}

		private void ZoomToExtents(bool zoomVerticalAxis = true)
		{
			using (this.ParentSurface.SuspendUpdates())
			{
				this.ParentSurface.ZoomExtentsX();

				if (zoomVerticalAxis)
				{
					this.ParentSurface.ZoomExtentsY();
				}

				// Marks the surface as zoomed by the user. That mode directs
				// CanPerformZoomOutOperation and ZoomOut to the extents checks.
				this.ParentSurface.ZoomState = ZoomStates.UserZooming;
			}
		}
	}
}
