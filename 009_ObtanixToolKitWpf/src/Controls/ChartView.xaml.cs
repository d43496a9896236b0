using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using Obtanix.ToolKitWpf.ViewModels;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
	/// <summary>
	/// Chart View.
	/// </summary>
	public partial class ChartView : IDisposable
	{
		/// <summary>
		/// Margin, border thickness and border brush bind the outer Border in ChartView.xaml to
		/// these properties, and all three default to empty values.
		/// </summary>
		public static readonly DependencyProperty ChartMarginProperty =
			DependencyProperty.Register("ChartMargin", typeof(Thickness), typeof(ChartView), new PropertyMetadata(new Thickness(0)));
		public static readonly DependencyProperty ChartBorderThicknessProperty =
			DependencyProperty.Register("ChartBorderThickness", typeof(Thickness), typeof(ChartView), new PropertyMetadata(new Thickness(0)));
		public static readonly DependencyProperty ChartBorderBrushProperty =
			DependencyProperty.Register("ChartBorderBrush", typeof(System.Windows.Media.Brush), typeof(ChartView), new PropertyMetadata(new System.Windows.Media.SolidColorBrush()));

		/// <summary>
		/// Set true when the scrollbar reports a range-change end and cleared on mouse-up, so only
		/// the first End event of one scrollbar gesture records a history entry.
		/// </summary>
		private bool _zoomingUsingScrollBarInProgress;
		/// <summary>
		/// Holds the surface state captured on scrollbar mouse-down, until a range change confirms
		/// that the gesture really zoomed or scrolled.
		/// </summary>
		private ZoomHistory _tempZoomHistory;

		/// <summary>
		/// Initializes a new instance of the <see cref="ChartView"/> class.
		/// </summary>
		public ChartView()
		{
			InitializeComponent();
			DataContextChanged += ChartView_DataContextChanged;
		}

		/// <summary>
		/// Detaches the collection handlers and clears the series and axes so the surfaces stop
		/// referring to the view model's objects.
		/// </summary>
		public void Dispose()
		{
			if (null != ChartViewModel)
			{
				ChartViewModel.YAxisDragModifiers.CollectionChanged -= YAxisDragModifiers_CollectionChanged;
				ChartViewModel.ErrorAnnotations.CollectionChanged -= ErrorAnnotations_CollectionChanged;
			}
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
			get { return (Obtanix.ToolKitWpf.ViewModels.ChartViewModel)DataContext; }
		}

		/// <summary>
		/// Moves the collection subscriptions from the old view model to the new one, and loads the
		/// Y axis drag modifiers that already exist, because later changes only arrive as deltas.
		/// </summary>
		private void ChartView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is ViewModels.ChartViewModel chartViewModel)
			{
				chartViewModel.YAxisDragModifiers.CollectionChanged -= YAxisDragModifiers_CollectionChanged;
				chartViewModel.ErrorAnnotations.CollectionChanged -= ErrorAnnotations_CollectionChanged;
			}
			
			// With no new view model there is nothing to subscribe to, and the temporary history
			// is left as it was.
			if (null == e.NewValue)
			{
				return;
			}

			foreach (var yAxisDragModifier in ChartViewModel.YAxisDragModifiers)
			{
				_sciChartSurfaceModifiers.ChildModifiers.Add(yAxisDragModifier);
			}

			ChartViewModel.YAxisDragModifiers.CollectionChanged += YAxisDragModifiers_CollectionChanged;
			ChartViewModel.ErrorAnnotations.CollectionChanged += ErrorAnnotations_CollectionChanged;

			// A fresh temporary history keeps a capture taken under the previous view model from
			// being saved into the new one.
			_tempZoomHistory = new ZoomHistory();
		}

		/// <summary>
		/// Mirrors additions and removals into the surface's modifier group; a Reset notification
		/// carries no item lists and so changes nothing here.
		/// </summary>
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

		/// <summary>
		/// Mirrors additions and removals into the surface annotations; a Reset notification
		/// carries no item lists and so changes nothing here.
		/// </summary>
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

		private void Scrollbar_SelectedRangeChanged(object sender, SciChart.Charting.Visuals.Events.SelectedRangeChangedEventArgs e)
		{
			if (SciChart.Charting.Visuals.Events.SelectedRangeEventType.End == e.EventType)
			{
				// The state captured on mouse-down is promoted into the shared history only once
				// per gesture, and only if a capture exists.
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
				_tempZoomHistory.Save(_sciChartSurface);
			}
		}
	}
}
