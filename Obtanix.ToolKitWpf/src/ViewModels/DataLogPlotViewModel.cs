/*
 * Plot view model whose samples are all the samples a data log stores under the plot's tool
 * parameter name, and which shows the name of its data log source. The constructor subscribes to
 * the source before StartDataSeries runs. A SourceName change on the source is re-raised as
 * DataLogSourceName, and Dispose unhooks and releases the source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolOptions;

namespace Obtanix.ToolKitWpf.ViewModels
{
    class DataLogPlotViewModel : PlotViewModelBase
    {
        private DataLogSource _dataLogSource;
        private readonly DataLogBase _dataLog;

        public DataLogPlotViewModel( Plot plot, Guid id, DataLogBase dataLog, DataLogSource dataLogSource, Func<bool> isLiveTrending, int? capacity, TimeSpan sampleTimeOffset )
            : base( plot, id, isLiveTrending, capacity, sampleTimeOffset )
        {
            _dataLog = dataLog;

            _dataLogSource = dataLogSource;
            _dataLogSource.PropertyChanged += DataLogSourcePropertyChanged;
            StartDataSeries();
        }

        public override void Dispose()
        {
            base.Dispose();
            // The null check makes a repeated Dispose unsubscribe only once.
            if ( _dataLogSource != null )
            {
                _dataLogSource.PropertyChanged -= DataLogSourcePropertyChanged;
                _dataLogSource = null;
            }
        }

        public override string DataLogSourceName
        {
            get
            {
                return _dataLogSource.SourceName;
            }
        }

        /// <summary>
        /// Reads the whole log for this parameter on each call, not only the new samples.
        /// </summary>
        protected override IEnumerable<ParameterValueSample> GetSamples()
        {
            return _dataLog.GetAllSamples( Plot.ToolParameterName );
        }

        private void DataLogSourcePropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if ( e.PropertyName.Equals("SourceName") )
            {
                OnPropertyChanged( "DataLogSourceName" );
            }
        }
    }
}
