/*
 * Shows a lookup-table chart and an operating-point marker, both driven by the
 * LookupTable2DChartViewModel found in DataContext. Each DataContext change moves the
 * PropertyChanged subscription from the old view model to the new one, then reapplies axis scaling
 * and the marker. Later property changes are moved onto the UI thread and reapply only the part
 * they affect. Dispose detaches both handlers and drops the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    ///   Interaction logic for LookupTable2DChartView.xaml
    /// </summary>
    public partial class LookupTable2DChartView : UserControl, IRunModeSelectable, IDisposable
    {
        public event Action<IEnumerable<Node>> SelectedNodesChanged;

        /// <summary>
        /// Created once and added to the chart collapsed; ApplyOperatingPoint only moves it,
        /// recolours its ellipse and toggles its visibility.
        /// </summary>
        private readonly CustomAnnotation _operatingPoint;
        private readonly Ellipse _operatingPointMarker;
        private LookupTable2DChartViewModel _viewModel;

        public LookupTable2DChartView()
        {
            InitializeComponent();
            _operatingPointMarker = new Ellipse { Width = 9, Height = 9, Stroke = Brushes.Black, StrokeThickness = 1 };
            _operatingPoint = new CustomAnnotation { Content = _operatingPointMarker, Visibility = Visibility.Collapsed };
            _chartSurface.Annotations.Add(_operatingPoint);
            DataContextChanged += OnDataContextChanged;
        }

        public void Dispose()
        {
            SelectedNodesChanged = null;
            DataContextChanged -= OnDataContextChanged;
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModelPropertyChanged;
                _viewModel = null;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribe before switching so a replaced view model no longer drives this view.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModelPropertyChanged;
            }
            // Any DataContext that is not this view-model type leaves _viewModel null, which hides
            // the marker and leaves the vertical axis as it was.
            _viewModel = DataContext as LookupTable2DChartViewModel;
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += ViewModelPropertyChanged;
            }
            ApplyScales();
            ApplyOperatingPoint();
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler may be raised off the UI thread, while axes and annotations must be
            // touched on it. BeginInvoke re-posts the same call asynchronously, so the update runs
            // later, not before this returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ViewModelPropertyChanged(sender, e)));
                return;
            }
            switch (e.PropertyName)
            {
                case nameof(LookupTable2DChartViewModel.AutoScale):
                case nameof(LookupTable2DChartViewModel.VerticalRange):
                    ApplyScales();
                    break;
                case nameof(LookupTable2DChartViewModel.OperatingPointX):
                case nameof(LookupTable2DChartViewModel.OperatingPointY):
                case nameof(LookupTable2DChartViewModel.ShowOperatingPoint):
                case nameof(LookupTable2DChartViewModel.OperatingPointColor):
                    ApplyOperatingPoint();
                    break;
                // A null or empty property name conventionally means every property changed, so
                // both parts are reapplied.
                case null:
                case "":
                    ApplyScales();
                    ApplyOperatingPoint();
                    break;
            }
        }

        /// <summary>
        /// The output axis follows the chart's scale (or its data, when it scales itself); the
        /// index axis always shows all of the index.
        /// </summary>
        private void ApplyScales()
        {
            // Set before the null check, so the horizontal axis auto-ranges even without a view
            // model.
            _xAxis.AutoRange = AutoRange.Always;
            if (_viewModel == null)
            {
                return;
            }
            _yAxis.AutoRange = _viewModel.AutoScale;
            // With AutoRange.Always the axis takes its range from the data, so VerticalRange is
            // applied only in the other modes.
            if (_viewModel.AutoScale != AutoRange.Always)
            {
                _yAxis.VisibleRange = _viewModel.VerticalRange;
            }
        }

        /// <summary>
        /// The marker sits on the table's output for the input's present value, in the chart's
        /// operating point colour, while the table and its input have values.
        /// </summary>
        private void ApplyOperatingPoint()
        {
            if (_viewModel == null || !_viewModel.ShowOperatingPoint)
            {
                _operatingPoint.Visibility = Visibility.Collapsed;
                return;
            }
            _operatingPoint.X1 = _viewModel.OperatingPointX;
            _operatingPoint.Y1 = _viewModel.OperatingPointY;
            var color = _viewModel.OperatingPointColor;
            // A null colour falls back to red; otherwise a new brush is built from the colour's A,
            // R, G and B channels each time this runs.
            _operatingPointMarker.Fill = color == null
                ? Brushes.Red
                : new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            _operatingPoint.Visibility = Visibility.Visible;
        }

        public IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e)
        {
            // Returns a single-element array holding Tag. A Tag of another type throws on the
            // cast, and a null Tag yields an array with one null entry.
            return new Node[] {(Node) Tag};
        }
    }
}
