/*
 * A plot view model whose samples come from evaluating the plot's calculated expression rather
 * than from one logged parameter. It subscribes to the expression's PropertyChanged before
 * starting the data series, and unsubscribes in Dispose. Whenever the expression reports a change
 * in validity, the data series is refilled, the scale is reinitialised from it, and bindings are
 * notified. Its data-log source name is built from all of the expression's parameter variables.
 */
using Obtanix.ToolKit.Tool;
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.Calculations;
using System.ComponentModel;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// This class is a PlotViewModelBase wrapper around a CalculatedCurve.
    /// </summary>
    internal class CalculatedPlotViewModel : PlotViewModelBase
    {
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public CalculatedPlotViewModel(Plot plot, Guid id, Func<bool> isLiveTrending, int? capacity, TimeSpan sampleTimeOffset)
            : base(plot, id, isLiveTrending, capacity, sampleTimeOffset)
        {
            // The handler is attached before StartDataSeries, so validity changes that happen
            // after construction are picked up.
            plot.Expression.PropertyChanged += new PropertyChangedEventHandler(Expression_PropertyChanged);
            StartDataSeries();
        }

        #endregion

        #region Construction Overrides

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // A new delegate with the same target and method compares equal to the one added in
            // the constructor, so this removes the subscription.
            Plot.Expression.PropertyChanged -= new PropertyChangedEventHandler(Expression_PropertyChanged);
            base.Dispose();
        }

        #endregion

        #region Properties

        public override string DataLogSourceName
        {
            get
            {
                // Duplicates are dropped and first-seen order is kept. For example, variables
                // logged from sources A, B and A give "A, B".
                List<string> dataLogSourceNames = new List<string>();
                foreach (ParameterVariable variable in Plot.Expression.ParameterVariables)
                {
                    dataLogSourceNames.Add(variable.DataLogSourceName);
                }

                return string.Join(", ", dataLogSourceNames.Distinct<string>());
            }
        }

        #endregion

        #region Method Overrides

        protected override IEnumerable<ParameterValueSample> GetSamples()
        {
            return Plot.Expression.Evaluate();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Event handler for when the expression changes
        /// </summary>
        private void Expression_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When validity changes, the series is rebuilt with a zero time offset and the plot is
            // rescaled from it. The source names and the expression may also have changed, so
            // bindings to both are notified.
            if (e.PropertyName.Equals("IsValid"))
            {
                UpdateDataSeries(TimeSpan.Zero);
                InitializePlotScaleFromDataSeries();

                OnPropertyChanged("DataLogSourceName");
                OnPropertyChanged("Expression");
            }

            if (e.PropertyName.Equals("DataLogSourceName"))
            {
                OnPropertyChanged("DataLogSourceName");
            }
        }

        #endregion
    }
}
