/*
 * Shows a pair of X and Y array view models as one editable line series and keeps both sides in
 * step. When either array reports a new value, the series is cleared, fully rebuilt, or has only
 * its Y values refreshed, depending on what differs. When a single Y value changes in the series,
 * it is written back into the Y array. Line and marker colours follow the descriptor's pen colour,
 * and Dispose detaches the four subscriptions made in the constructor.
 */
using System;
using System.ComponentModel;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.Tool
{
    public class XYSeriesViewModel : LineRenderableSeriesViewModel, INotifyPropertyChanged
    {
        private readonly ArrayDataViewModel _xArrayDataViewModel;
        private readonly ArrayDataViewModel _yArrayDataViewModel;
        private readonly LookupTable2DChartDescriptor _chartDescriptor;

        /// <summary>
        /// Assigned as this view model's DataSeries; every point appended to it carries a
        /// SelectedPointMetadata.
        /// </summary>
        private readonly XyDataSeries<double, double> _dataSeries = new XyDataSeries<double, double>();

        public XYSeriesViewModel(LookupTable2DChartDescriptor chartDescriptor, ArrayDataViewModel xArrayDataViewModel,
            ArrayDataViewModel yArrayDataViewModel)
        {
            DataSeries = _dataSeries;
            _dataSeries.DataSeriesChanged += _dataSeries_DataSeriesChanged;

            _xArrayDataViewModel = xArrayDataViewModel;
            _yArrayDataViewModel = yArrayDataViewModel;

            _chartDescriptor = chartDescriptor;
            _chartDescriptor.PropertyChanged += _chartDescriptor_PropertyChanged;

            PointMarker = new EllipsePointMarker { Width = 8, Height = 8 };

            // Selected points are drawn larger than normal ones, with the pen colour as stroke and
            // its light variant as fill.
            SelectedPointMarker = new EllipsePointMarker
            {
                Width = 12,
                Height = 12,
                Stroke = System.Windows.Media.Color.FromArgb(_chartDescriptor.PenColor.A, _chartDescriptor.PenColor.R,
                    _chartDescriptor.PenColor.G, _chartDescriptor.PenColor.B),
                Fill = System.Windows.Media.Color.FromArgb(_chartDescriptor.PenColor.LightVariant.A,
                    _chartDescriptor.PenColor.LightVariant.R, _chartDescriptor.PenColor.LightVariant.G,
                    _chartDescriptor.PenColor.LightVariant.B)
            };

            Stroke = System.Windows.Media.Color.FromArgb(_chartDescriptor.PenColor.A, _chartDescriptor.PenColor.R,
                _chartDescriptor.PenColor.G, _chartDescriptor.PenColor.B);

            StrokeThickness = 2;
            IsSelected = true;

            _xArrayDataViewModel.ValueUpdated += ArrayDataViewModel_ValueUpdated;
            _yArrayDataViewModel.ValueUpdated += ArrayDataViewModel_ValueUpdated;
        }

        public void Dispose()
        {
            // Until this runs, the arrays and descriptor keep this object referenced through their
            // handlers.
            _xArrayDataViewModel.ValueUpdated -= ArrayDataViewModel_ValueUpdated;
            _yArrayDataViewModel.ValueUpdated -= ArrayDataViewModel_ValueUpdated;
            _chartDescriptor.PropertyChanged -= _chartDescriptor_PropertyChanged;
            _dataSeries.DataSeriesChanged -= _dataSeries_DataSeriesChanged;
        }

        private void ArrayDataViewModel_ValueUpdated()
        {
            // If either array has no value, the chart shows no points rather than stale ones.
            if (!_yArrayDataViewModel.IsValued || !_xArrayDataViewModel.IsValued)
            {                
                _dataSeries.Clear();
                return;
            }

            // A length change forces a rebuild because points can no longer be matched by
            // position; for example, 3 points against a 4-element X array.
            if (_dataSeries.Count != _xArrayDataViewModel.ArrayValues.Length)
            {
                ReplaceAllData();
                return;
            }

            int index = 0;

            // X values are compared exactly, position by position. Any mismatch rebuilds
            // everything, because ReplaceYData passes each point's existing X when updating it.
            foreach (var xValue in _dataSeries.XValues)
            {
                if (xValue != _xArrayDataViewModel.ArrayValues[index].AsDouble())
                {
                    ReplaceAllData();
                    return;
                }

                index++;
            }

            index = 0;

            // With X unchanged, one differing Y refreshes all of them. For example, series Y
            // [5,6,7] against array [5,9,7] rewrites all three points.
            foreach (var yValue in _dataSeries.YValues)
            {
                if (yValue != _yArrayDataViewModel.ArrayValues[index].AsDouble())
                {
                    ReplaceYData();
                    return;
                }

                index++;
            }
        }

        private void ReplaceAllData()
        {
            _dataSeries.Clear();

            // The Y array is indexed using the X array's length, so Y must hold at least as many
            // elements as X.
            for (int i = 0; i < _xArrayDataViewModel.ArrayValues.Length; i++)
            {
                _dataSeries.Append(_xArrayDataViewModel.ArrayValues[i].AsDouble(), _yArrayDataViewModel.ArrayValues[i].AsDouble(), new SelectedPointMetadata());
            }
        }

        private void ReplaceYData()
        {
            int index = 0;

            // Walks the existing X values in order, pairing each with the Y array element at the
            // same position.
            foreach (var xValue in _dataSeries.XValues)
            {
                _dataSeries.Update(xValue, _yArrayDataViewModel.ArrayValues[index].AsDouble());
                index++;
            }
        }

        private void _chartDescriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every descriptor property name is forwarded, not just the colour.
            OnPropertyChanged(e.PropertyName);

            if (e.PropertyName.Equals(nameof(LookupTable2DChartDescriptor.PenColor)))
            {
                Stroke = System.Windows.Media.Color.FromArgb(_chartDescriptor.PenColor.A,
                    _chartDescriptor.PenColor.R, _chartDescriptor.PenColor.G, _chartDescriptor.PenColor.B);

                SelectedPointMarker.Stroke = System.Windows.Media.Color.FromArgb(_chartDescriptor.PenColor.A,
                    _chartDescriptor.PenColor.R, _chartDescriptor.PenColor.G, _chartDescriptor.PenColor.B);

                SelectedPointMarker.Fill = System.Windows.Media.Color.FromArgb(
                    _chartDescriptor.PenColor.LightVariant.A, _chartDescriptor.PenColor.LightVariant.R,
                    _chartDescriptor.PenColor.LightVariant.G, _chartDescriptor.PenColor.LightVariant.B);
            }
        }

        private void _dataSeries_DataSeriesChanged(object sender, DataSeriesChangedEventArgs e)
        {
            // Only an update that changes one Y value is written back; other actions, such as
            // clears or multi-item updates, are ignored.
            if (  e.DataSeriesAction == DataSeriesAction.Update
               && e.DataSeriesUpdate == DataSeriesUpdate.Y
               && e.ChangedItemsCount == 1)
            {
                var newVal = _dataSeries.YValues[e.StartIndex];
                var newValIndex = (uint)e.StartIndex;

                // Skips the write when the array already holds this exact value, so values that
                // came from the array are not written back to it.
                if (_yArrayDataViewModel.ArrayValues[newValIndex].AsDouble() == newVal)
                {
                    return;
                }

                _yArrayDataViewModel.WriteValue(newValIndex, newVal);
            }
        }

        public class SelectedPointMetadata : IPointMetadata, INotifyPropertyChanged
        {
            private bool _isSelected;

            public event PropertyChangedEventHandler PropertyChanged;

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    // The change event fires on every set, even when the value is unchanged.
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }
    }
}
