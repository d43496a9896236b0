/*
 * Connects a chart surface to whichever BarChartViewModel is set as the DataContext. When the
 * DataContext changes, the view drops its handlers from the old view model, subscribes to the new
 * one's RefreshBarChart and PropertyChanged events, and copies its axis providers and range onto
 * the chart. Later range changes and refresh requests reapply the axes on the UI dispatcher.
 * Dispose detaches the handlers and clears the surface's series, providers and axes.
 */
using System.ComponentModel;
using System.Windows;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for BarChartView.xaml
    /// </summary>
    public partial class BarChartView : System.IDisposable
    {
        public BarChartView()
        {
            InitializeComponent();
            DataContextChanged += BarChartView_DataContextChanged;
        }

        private BarChartViewModel BarChartViewModel => DataContext as BarChartViewModel;

        public void Dispose()
        {
            // The handlers are removed from the current view model only; any earlier one was
            // already detached when the DataContext changed.
            if (BarChartViewModel is BarChartViewModel viewModel)
            {
                viewModel.RefreshBarChart -= RefreshBarChart;
                viewModel.PropertyChanged -= BarChartViewModel_PropertyChanged;
            }
            _sciChartSurface.RenderableSeries = null;
            _xAxis.LabelProvider = null;
            _yAxis.TickProvider = null;
            _sciChartSurface.XAxis = null;
            _sciChartSurface.YAxes = null;
        }

        private void BarChartView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching the replaced view model stops it from refreshing this view after it is
            // gone.
            if (e.OldValue is BarChartViewModel oldVm)
            {
                oldVm.RefreshBarChart -= RefreshBarChart;
                oldVm.PropertyChanged -= BarChartViewModel_PropertyChanged;
            }

            var viewModel = BarChartViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.RefreshBarChart += RefreshBarChart;
            viewModel.PropertyChanged += BarChartViewModel_PropertyChanged;
            ApplyAxes();
        }

        private void BarChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty or null property name signals that every property changed, so the range is
            // reapplied in that case too.
            if (e.PropertyName == nameof(BarChartViewModel.VisibleRange) || string.IsNullOrEmpty(e.PropertyName))
            {
                Dispatcher.BeginInvoke(new System.Action(ApplyAxes));
            }
        }

        /// <summary>
        /// The bars' axis names the parameters (the view model's label provider); the value axis
        /// shows the chart's low to high value with its grid ticks.
        /// </summary>
        private void ApplyAxes()
        {
            var viewModel = BarChartViewModel;
            if (viewModel == null)
            {
                return;
            }
            _xAxis.LabelProvider = viewModel.BarsLabelProvider;
            _yAxis.TickProvider = viewModel.TickProvider;
            // With auto-ranging off, the chart keeps the view model's low-to-high range instead of
            // fitting the axis to the data.
            _yAxis.AutoRange = AutoRange.Never;
            _yAxis.VisibleRange = viewModel.VisibleRange;
        }

        private void RefreshBarChart()
        {
            // A call from another thread is queued on the UI thread, where this method runs again
            // and passes this check.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(RefreshBarChart));
                return;
            }
            // The range and providers may be new; then the surface draws again.
            ApplyAxes();
            _sciChartSurface.InvalidateElement();
        }
    }
}
