/*
 * Binds one SciChart vertical axis to a Plot. Its range, auto-ranging, title from units, colour,
 * side and number format follow the plot, and ranges produced on the axis are written back to the
 * plot's VerticalVisualRange. Plot changes arrive by property name through PlotPropertyChanged.
 * Auto-ranging is on only when the plot auto-scales and its default scale isn't overridden; in
 * that case there is no drag modifier, and otherwise a scale-mode drag modifier is created. Each
 * replacement of the modifier is announced. Dispose detaches from the plot's PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Controls;
using Brush = System.Windows.Media.Brush;
using Range = Obtanix.ToolKit.Tool.Range<double>;

namespace Obtanix.ToolKitWpf.ViewModels;

	public class VerticalAxisViewModel : BaseVerticalAxisViewModel
	{
		private VerticalAxisDragModifier _dragModifier;

		private readonly Plot _plot;

		public VerticalAxisViewModel(Plot plot, Guid id)
		{
			_plot = plot;

			_plot.PropertyChanged += PlotPropertyChanged;

			AutoRange = PlotAutoRange;
			SetVisualRange();

			AxisTitle = PlotAxisTitle;
			FontSize = SerializableFontSize.DefaultFontSizeDIP();

			DrawMajorBands = false;

			SetAxisAlignment();

			SetColor(Color.FromArgb(_plot.Color.A, _plot.Color.R, _plot.Color.G, _plot.Color.B));

			Id = id.ToString();
			TextFormatting = _plot.NumberFormat.ToString();
			// Pads five percent of the span at each end, so a 0–100 data range shows about -5 to
			// 105 when auto-ranged.
			GrowBy = new DoubleRange(0.05, 0.05);

			VisibleRangeChanged += AxisRangeChanged;
			SetDragModifier();
		}

		public override void Dispose()
		{
			_plot.PropertyChanged -= PlotPropertyChanged;
		}

		public override YAxisDragModifier DragModifier => _dragModifier;

		public override bool IsForPlot(Plot plot)
		{
			return plot.Equals(_plot);
		}

		public override void RestoreVisibleRangeToDefaults()
		{
			// Clears the override first, so PlotAutoRange returns Auto again for an auto-scaling
			// plot; a fixed-scale plot gets its visual range reset to ScaleLow–ScaleHigh, for
			// example 0–100.
			_plot.OverrideDefaultScale = false;
			AutoRange = PlotAutoRange;

			if (!_plot.AutoScale)
			{
				_plot.VerticalVisualRange = new Range(_plot.ScaleLow, _plot.ScaleHigh);
			}

			SetVisualRange();
		}

		private AutoRange PlotAutoRange
		{
			get
			{
				// Decision table: an override gives Never, a fixed scale gives Never, and only an
				// auto-scaling plot without override gives Auto.
				if (_plot.OverrideDefaultScale)
				{
					return SciChart.Charting.Visuals.Axes.AutoRange.Never;
				}
				
				if (!_plot.AutoScale)
				{
					return SciChart.Charting.Visuals.Axes.AutoRange.Never;
				}

				return SciChart.Charting.Visuals.Axes.AutoRange.Auto;
			}
		}

		private string PlotAxisTitle
		{
			get
			{
				// A single blank replaces empty units, so the axis title is never empty.
				return string.IsNullOrEmpty(_plot.Units.ToString()) ? " " : _plot.Units.ToString();
			}
		}

		private void SetColor(Color color)
		{
			TickTextBrush = new SolidColorBrush(color);
			BorderBrush = new SolidColorBrush(color);
		}

		private void SetVisualRange()
		{
			if (!_plot.AutoScale)
			{
				VisibleRange = RangeFactory.NewRange(_plot.VerticalVisualRange.Min, _plot.VerticalVisualRange.Max);
			}
		}

		private void SetAxisAlignment()
		{
			// None hides the axis and Left puts it on the left; every other position aligns right,
			// and the one-unit border sits on the edge matching that side.
			Visibility = _plot.ScalePosition == Plot.VerticalAxisPosition.None ? Visibility.Collapsed : Visibility.Visible;
			AxisAlignment = _plot.ScalePosition == Plot.VerticalAxisPosition.Left ? SciChart.Charting.Visuals.Axes.AxisAlignment.Left : SciChart.Charting.Visuals.Axes.AxisAlignment.Right;
			BorderThickness = AxisAlignment == SciChart.Charting.Visuals.Axes.AxisAlignment.Left ? new Thickness(1, 0, 0, 0) : new  Thickness(0, 0, 1, 0);
		}

		private void SetDragModifier()
		{
			AutoRange = PlotAutoRange;

			var oldDragModifier = _dragModifier;

			// The modifier exists exactly when AutoRange is Never: with auto-scale and an
			// override, or with a fixed scale.
			if (_plot.AutoScale)
			{
				if (_plot.OverrideDefaultScale)
				{
					_dragModifier = CreateDragModifier();
				}
				else
				{
					_dragModifier = null;
				}
			}
			else
			{
				_dragModifier = CreateDragModifier();
			}

			// Both old and new modifier are passed, and either may be null, so listeners can
			// detach one and attach the other.
			SignalDragModifierChanged(oldDragModifier, _dragModifier);
			OnPropertyChanged("DragModifier");
		}

		private void PlotPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ScaleHigh")
			{
				RestoreVisibleRangeToDefaults();
			}
			else if (e.PropertyName == "ScaleLow")
			{
				RestoreVisibleRangeToDefaults();
			}
			else if (e.PropertyName == "AutoScale")
			{
				RestoreVisibleRangeToDefaults();
				SetDragModifier();
			}
			else if (e.PropertyName == "Units")
			{
				AxisTitle = PlotAxisTitle;
			}
			else if (e.PropertyName == "Color")
			{
				SetColor(Color.FromArgb(_plot.Color.A, _plot.Color.R, _plot.Color.G, _plot.Color.B));
			}
			else if (e.PropertyName == "ScalePosition")
			{
				SetAxisAlignment();
			}
			else if (e.PropertyName == "NumberFormat")
			{
				TextFormatting = _plot.NumberFormat.ToString();
			}
			else if (e.PropertyName == "VerticalVisualRange")
			{
				var range = RangeFactory.NewRange(_plot.VerticalVisualRange.Min, _plot.VerticalVisualRange.Max);
			
				// && binds tighter than ||, so this runs whenever RestoringDefaultScale is set, or
				// else when the range differs and the plot is fixed-scale or overridden; for an
				// auto-scaling plot with no override and no restore, the change is ignored.
				if (!VisibleRange.Equals(range) && (!_plot.AutoScale || _plot.OverrideDefaultScale) || _plot.RestoringDefaultScale)
				{
					// The modifier and AutoRange are re-evaluated before the new range is applied.
					SetDragModifier();		
					VisibleRange = range; 
					
				}
			}
		}

		private VerticalAxisDragModifier CreateDragModifier()
		{
			return new VerticalAxisDragModifier(_plot)
			{
				DragMode = AxisDragModes.Scale,
				AxisId = Id
			};
		}

		private void AxisRangeChanged(object sender, VisibleRangeChangedEventArgs e)
		{
			var range = new Range((double)e.NewVisibleRange.Min, (double)e.NewVisibleRange.Max);
			
			// The plot is written only when the new range differs from the axis's current
			// VisibleRange.
			if (!VisibleRange.Equals(range))
			{
				_plot.VerticalVisualRange = range;
			}
		}
	}
