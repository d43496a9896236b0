using System.Windows;
using SciChart.Charting.Visuals.Annotations;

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
            // Subscribing here lets the view hook each new view model's refresh event as the
            // DataContext changes.
            DataContextChanged += BarChartView_DataContextChanged;
        }

        private BarChartViewModel BarChartViewModel => DataContext as BarChartViewModel;

        public void Dispose()
        {
            // Series, providers and axes are cleared on disposal so that the chart surface lets go
            // of the parts it holds.
            _sciChartSurface.RenderableSeries = null;
            _xAxis.LabelProvider = null;
            _yAxis.TickProvider = null;
            _sciChartSurface.XAxis = null;
            _sciChartSurface.YAxes = null;
        }

        private void BarChartView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is BarChartViewModel oldVm)
            {
                // Unhooking the old view model stops a replaced context from still driving redraws
                // of this view.
                oldVm.RefreshBarChart -= RefreshBarChart;
            }

            // A null context means there is nothing to subscribe to.
            if (e.NewValue == null)
            {
                return;
            }

            // If the new context is not a BarChartViewModel, the property is null and this line
            // throws.
            BarChartViewModel.RefreshBarChart += RefreshBarChart;
        }

        private void RefreshBarChart()
        {
            // This only requests a redraw of the existing surface; it does not rebuild series or
            // axes.
            _sciChartSurface.InvalidateElement();
        }
    }
}
