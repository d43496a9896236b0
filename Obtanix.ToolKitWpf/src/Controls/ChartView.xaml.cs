/*
 * Keeps two chart surfaces, the main chart and an overview below it, in step with the
 * ChartViewModel held in DataContext. Each time a plot or axis is added, removed or changed, it
 * rebuilds the series and vertical axes from scratch. It follows the view model's collections and
 * each shown item's PropertyChanged, and runs every rebuild on the UI thread. It also moves the
 * view model's vertical-axis drag modifiers and warning annotations onto the main surface. A
 * scrollbar drag first records the chart's zoom state in a temporary history, then moves it into
 * the view model's shared ZoomHistory.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using Obtanix.ToolKitWpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Controls
{
	/// <summary>
	/// Chart View.
	/// </summary>
	public partial class ChartView : IDisposable
	{
		public static readonly DependencyProperty ChartMarginProperty =
			DependencyProperty.Register("ChartMargin", typeof(Thickness), typeof(ChartView), new PropertyMetadata(new Thickness(0)));
		public static readonly DependencyProperty ChartBorderThicknessProperty =
			DependencyProperty.Register("ChartBorderThickness", typeof(Thickness), typeof(ChartView), new PropertyMetadata(new Thickness(0)));
		public static readonly DependencyProperty ChartBorderBrushProperty =
			DependencyProperty.Register("ChartBorderBrush", typeof(System.Windows.Media.Brush), typeof(ChartView), new PropertyMetadata(new System.Windows.Media.SolidColorBrush()));

		/// <summary>
		/// Set when the first End event of a scrollbar drag has pushed a zoom step, and cleared on
		/// left-button release. This keeps each drag to a single history entry.
		/// </summary>
		private bool _zoomingUsingScrollBarInProgress;
		/// <summary>
		/// Holds the zoom state taken when the scrollbar is pressed. Remains null until a
		/// ChartViewModel has been set as DataContext.
		/// </summary>
		private ZoomHistory _tempZoomHistory;
		/// <summary>
		/// The plots and axes whose settings the surfaces were last given.
		/// </summary>
		private readonly List<INotifyPropertyChanged> _shownChartItems = new List<INotifyPropertyChanged>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ChartView"/> class.
		/// </summary>
		public ChartView()
		{
			InitializeComponent();
			// Subscriptions to the view model are made only on DataContext changes, so a view
			// model set before this line would not be watched.
			DataContextChanged += ChartView_DataContextChanged;
		}

		public void Dispose()
		{
			if (null != ChartViewModel)
			{
				ChartViewModel.YAxisDragModifiers.CollectionChanged -= YAxisDragModifiers_CollectionChanged;
				ChartViewModel.ErrorAnnotations.CollectionChanged -= ErrorAnnotations_CollectionChanged;
				WatchChart(ChartViewModel, false);
			}
			// Passing null unhooks every plot and axis in _shownChartItems and empties the list.
			WatchChartItems(null);
			DataContextChanged -= ChartView_DataContextChanged;

			if (null != _sciChartSurface)
			{
				_sciChartSurface.RenderableSeries = null;
				_sciChartSurface.XAxes = null;
				_sciChartSurface.YAxes = null;

				_overviewSurface.RenderableSeries = null;
				_sciChartSurface.XAxes = null;
				_sciChartSurface.YAxes = null;
			}
		}

		public Thickness ChartMargin
		{
			get { return (Thickness)GetValue(ChartMarginProperty); }
			set { SetValue(ChartMarginProperty, value); }
		}

		public Thickness ChartBorderThickness
		{
			get { return (Thickness)GetValue(ChartBorderThicknessProperty); }
			set { SetValue(ChartBorderThicknessProperty, value); }
		}

		public System.Windows.Media.Brush ChartBorderBrush
		{
			get { return (System.Windows.Media.Brush)GetValue(ChartBorderBrushProperty); }
			set { SetValue(ChartBorderBrushProperty, value); }
		}

		/// <summary>
		/// Gets the chart view model.
		/// </summary>
		private Obtanix.ToolKitWpf.ViewModels.ChartViewModel ChartViewModel
		{
			// The cast throws if DataContext is set to anything other than a ChartViewModel or
			// null.
			get { return (Obtanix.ToolKitWpf.ViewModels.ChartViewModel)DataContext; }
		}

		private void ChartView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The old view model's handlers, modifiers and annotations are detached first, so
			// nothing is left on the surfaces from the old view model.
			if (e.OldValue is ViewModels.ChartViewModel chartViewModel)
			{
				chartViewModel.YAxisDragModifiers.CollectionChanged -= YAxisDragModifiers_CollectionChanged;
				chartViewModel.ErrorAnnotations.CollectionChanged -= ErrorAnnotations_CollectionChanged;
				WatchChart(chartViewModel, false);
				foreach (var yAxisDragModifier in chartViewModel.YAxisDragModifiers)
				{
					_sciChartSurfaceModifiers.ChildModifiers.Remove(yAxisDragModifier);
				}
				foreach (var errorAnnotation in chartViewModel.ErrorAnnotations)
				{
					_sciChartSurface.Annotations.Remove(errorAnnotation);
				}
			}
			// Runs before the null check, so a null DataContext still clears both surfaces by
			// building them from empty collections.
			ShowPlots();
			
			if (null == e.NewValue)
			{
				return;
			}
			WatchChart(ChartViewModel, true);

			foreach (var yAxisDragModifier in ChartViewModel.YAxisDragModifiers)
			{
				_sciChartSurfaceModifiers.ChildModifiers.Add(yAxisDragModifier);
			}

			ChartViewModel.YAxisDragModifiers.CollectionChanged += YAxisDragModifiers_CollectionChanged;
			ChartViewModel.ErrorAnnotations.CollectionChanged += ErrorAnnotations_CollectionChanged;

			// A fresh temporary history ensures a scrollbar press recorded under the old view
			// model is never pushed into the new one's ZoomHistory.
			_tempZoomHistory = new ZoomHistory();
		}

		private void YAxisDragModifiers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (null != e.NewItems)
			{
				foreach (YAxisDragModifier modifier in e.NewItems)
				{
					_sciChartSurfaceModifiers.ChildModifiers.Add(modifier);
				}
			}

			if (null != e.OldItems)
			{
				foreach (YAxisDragModifier modifier in e.OldItems)
				{
					_sciChartSurfaceModifiers.ChildModifiers.Remove(modifier);
				}
			}
		}

		private void ErrorAnnotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (null != e.NewItems)
			{
				foreach (WarningAnnotation item in e.NewItems)
				{
					_sciChartSurface.Annotations.Add(item);
				}
			}

			if (null != e.OldItems)
			{
				foreach (WarningAnnotation item in e.OldItems)
				{
					_sciChartSurface.Annotations.Remove(item);
				}
			}
		}

		/// <summary>
		/// Hands the plots and axes of the view model to the surfaces the way the chart library
		/// takes them: each plot's data series as a line series on the plot's vertical axis, on
		/// the chart and on the overview below it; the visible vertical axes on the chart and the
		/// hidden, always auto-ranged ones on the overview; the visible time range on the time
		/// axis. Done again whenever a plot or an axis comes, goes or changes.
		/// </summary>
		private void ShowPlots()
		{
			var chartViewModel = DataContext as ViewModels.ChartViewModel;
			var plotViewModels = chartViewModel?.PlotViewModels ?? new ObservableCollection<PlotViewModelBase>();
			var verticalAxes = chartViewModel?.VerticalAxes ?? new ObservableCollection<BaseVerticalAxisViewModel>();
			var hiddenVerticalAxes = chartViewModel?.HiddenVerticalAxes ?? new ObservableCollection<BaseVerticalAxisViewModel>();
			// Watching happens before the surfaces are rebuilt, so exactly the items about to be
			// shown are followed.
			WatchChartItems(new List<INotifyPropertyChanged>(plotViewModels).Concat(verticalAxes).Concat(hiddenVerticalAxes));

			_sciChartSurface.RenderableSeries = CreateSeries(plotViewModels);
			_sciChartSurface.YAxes = CreateAxes(verticalAxes);
			// The overview gets its own set of series objects rather than sharing the main
			// chart's.
			_overviewSurface.RenderableSeries = CreateSeries(plotViewModels);
			_overviewSurface.YAxes = CreateAxes(hiddenVerticalAxes);
			// With no view model this sets the time axis range to null.
			_xAxis.VisibleRange = chartViewModel?.HorizontalRange;
		}

		private static ObservableCollection<IRenderableSeries> CreateSeries(IEnumerable<PlotViewModelBase> plotViewModels)
		{
			var series = new ObservableCollection<IRenderableSeries>();
			foreach (var plotViewModel in plotViewModels)
			{
				series.Add(new FastLineRenderableSeries
				{
					DataSeries = plotViewModel.DataSeries,
					YAxisId = plotViewModel.YAxisId,
					Stroke = Color.FromArgb(plotViewModel.Color.A, plotViewModel.Color.R, plotViewModel.Color.G, plotViewModel.Color.B),
					IsVisible = plotViewModel.IsVisible
				});
			}
			return series;
		}

		private static AxisCollection CreateAxes(IEnumerable<BaseVerticalAxisViewModel> axisViewModels)
		{
			var axes = new AxisCollection();
			foreach (var axisViewModel in axisViewModels)
			{
				axes.Add(new NumericAxis
				{
					Id = axisViewModel.Id,
					VisibleRange = axisViewModel.VisibleRange,
					AutoRange = axisViewModel.AutoRange,
					LabelProvider = axisViewModel.LabelProvider,
					Visibility = axisViewModel.Visibility
				});
			}
			return axes;
		}

		private void WatchChart(ViewModels.ChartViewModel chartViewModel, bool watch)
		{
			if (watch)
			{
				chartViewModel.PropertyChanged += ChartViewModel_PropertyChanged;
				chartViewModel.PlotViewModels.CollectionChanged += ChartItems_CollectionChanged;
				chartViewModel.VerticalAxes.CollectionChanged += ChartItems_CollectionChanged;
				chartViewModel.HiddenVerticalAxes.CollectionChanged += ChartItems_CollectionChanged;
			}
			else
			{
				chartViewModel.PropertyChanged -= ChartViewModel_PropertyChanged;
				chartViewModel.PlotViewModels.CollectionChanged -= ChartItems_CollectionChanged;
				chartViewModel.VerticalAxes.CollectionChanged -= ChartItems_CollectionChanged;
				chartViewModel.HiddenVerticalAxes.CollectionChanged -= ChartItems_CollectionChanged;
			}
		}

		private void WatchChartItems(IEnumerable<INotifyPropertyChanged> chartItems)
		{
			foreach (var chartItem in _shownChartItems)
			{
				chartItem.PropertyChanged -= ChartItem_PropertyChanged;
			}
			_shownChartItems.Clear();
			// Null is treated as an empty sequence, which only unhooks.
			foreach (var chartItem in chartItems ?? new INotifyPropertyChanged[0])
			{
				_shownChartItems.Add(chartItem);
				chartItem.PropertyChanged += ChartItem_PropertyChanged;
			}
		}

		private void ChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ViewModels.ChartViewModel.HorizontalRange))
			{
				// Only the time axis range changes here; series and axes are left as they are.
				OnUiThread(() => _xAxis.VisibleRange = ChartViewModel?.HorizontalRange);
			}
			else if (e.PropertyName == nameof(ViewModels.ChartViewModel.VerticalAxes))
			{
				// A new VerticalAxes collection needs a full rebuild. It is not watched by
				// WatchChart, which keeps its handler on the instance it hooked earlier.
				OnUiThread(ShowPlots);
			}
		}

		private void ChartItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnUiThread(ShowPlots);
		}

		/// <summary>
		/// A plot's visibility or colour, or any setting of an axis.
		/// </summary>
		private void ChartItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Axes pass on any property. Plots pass only on IsVisible or Color, so their other
			// changes do not cause a rebuild.
			if (!(sender is PlotViewModelBase) || e.PropertyName == nameof(PlotViewModelBase.IsVisible) || e.PropertyName == nameof(PlotViewModelBase.Color))
			{
				OnUiThread(ShowPlots);
			}
		}

		private void OnUiThread(Action action)
		{
			if (Dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				// From another thread the action is queued without waiting, so the surfaces update
				// after this handler has returned.
				Dispatcher.BeginInvoke(action);
			}
		}

		private void Scrollbar_SelectedRangeChanged(object sender, SciChart.Charting.Visuals.Events.SelectedRangeChangedEventArgs e)
		{
			if (SciChart.Charting.Visuals.Events.SelectedRangeEventType.End == e.EventType)
			{
				// Fires only on the first End event of a drag. The press saved a state in
				// _tempZoomHistory, and Pop moves that state into the shared history that the
				// zoom-out undo reads from.
				if (false == _zoomingUsingScrollBarInProgress &&
					null != ChartViewModel &&
					_tempZoomHistory.HasData)
				{
					ChartViewModel.ZoomHistory.Save(_tempZoomHistory.Pop());
				}

				_zoomingUsingScrollBarInProgress = true;
			}
		}

		private void Scrollbar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_zoomingUsingScrollBarInProgress = false;
		}

		private void Scrollbar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (null != ChartViewModel)
			{
				// Records the main chart's state before the scrollbar moves it, ready to be pushed
				// on the first End event.
				_tempZoomHistory.Save(_sciChartSurface);
			}
		}
	}
}
