/*
 * Adapts a plot view model's data series to the trending sample enumerator. Each point pairs the X
 * value, cast to DateTime, with the Y value at the same index, cast to double. The position starts
 * before the first point, and Current reads the live series on every access.
 */
using System;

namespace Obtanix.ToolKitWpf.ViewModels.Chart
{
    public class PlotViewModelParameterValueSampleEnumerator : ToolKit.Tool.Trending.DataLogging.IParameterValueSampleEnumerator
    {
        private readonly PlotViewModelBase _plotViewModel;
        private int _dataSeriesIndex = -1;

        public PlotViewModelParameterValueSampleEnumerator(PlotViewModelBase plotViewModel)
        {
            _plotViewModel = plotViewModel;
        }

        public void Dispose()
        {

        }

        public ToolKit.Tool.Trending.DataLogging.ParameterValueSample Current
        {
            get
            {
                if (_dataSeriesIndex == -1)
                    throw new Exception("Enumerator is invalid.  Call MoveNext before accessing Current");
                return new ToolKit.Tool.Trending.DataLogging.ParameterValueSample((DateTime)_plotViewModel.DataSeries.XValues[_dataSeriesIndex],
                                                                                  (double)_plotViewModel.DataSeries.YValues[_dataSeriesIndex]);
            }
        }

        public bool MoveNext()
        {
            // With Count 0 the index -1 already equals Count - 1, so an empty series yields
            // nothing. With 3 points MoveNext returns true for indexes 0, 1 and 2, then false.
            if (_dataSeriesIndex == _plotViewModel.DataSeries.Count - 1)
                return false;
            _dataSeriesIndex++;
            return true;
        }

        public void Reset()
        {
            _dataSeriesIndex = -1;
        }
    }
}
