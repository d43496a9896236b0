using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Collections.Generic;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Creates the Bar label texts
    /// </summary>
    public class BarsLabelProvider : NumericLabelProvider, IDisposable
    {
        #region Fields
        /// <summary>
        /// Indexed by the axis data value, so the position of a bar in this list is its tick
        /// position.
        /// </summary>
        IList<BarViewModel> _barViewModels;

        /// <summary>
        /// One tick label view model per bar, reused across axis updates so each keeps its single
        /// property-changed subscription.
        /// </summary>
        IDictionary<BarViewModel, BarTickLabelViewModel> _tickViewModels = new Dictionary<BarViewModel, BarTickLabelViewModel>();
        #endregion

        #region Constructors
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="barViewModels">The list of bar view models</param>
        public BarsLabelProvider(IList<BarViewModel> barViewModels)
        {
            _barViewModels = barViewModels;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Disposes the bars label provider
        /// </summary>
        public void Dispose()
        {
            // Each cached label holds a handler on its bar; disposing them detaches those handlers
            // before the cache is emptied.
            foreach (KeyValuePair<BarViewModel, BarTickLabelViewModel> keyValue in _tickViewModels)
                keyValue.Value.Dispose();

            _tickViewModels.Clear();
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Overrides UpdateDataContext
        /// </summary>
        /// <param name="labelDataContext">ITickLabelViewModel</param>
        /// <param name="dataValue">IComparable</param>
        /// <returns></returns>
        public override ITickLabelViewModel UpdateDataContext(ITickLabelViewModel labelDataContext, IComparable dataValue)
        {
            // no reason to update the data context just return back the creation for a data context
            return CreateDataContext(dataValue);
        }

        /// <summary>
        /// Overrides CreateDataContext
        /// </summary>
        /// <param name="dataValue">IComparable</param>
        /// <returns></returns>
        public override ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            // get the bar by this y location 
            BarViewModel barVM = GetBarVM(dataValue);

            // no bar at this location, use the default numeric label
            if (barVM == null)
                return base.CreateDataContext(dataValue);

            // if we contain this value, return it
            if ( _tickViewModels.ContainsKey(barVM))
                return _tickViewModels[barVM];

            // otherwise create it and add it to the dictionary
            var viewModel = new BarTickLabelViewModel(barVM);
            // Cached so later calls for the same bar return this instance instead of subscribing
            // another one to the bar.
            _tickViewModels.Add(barVM, viewModel);

            return viewModel;
        }

        #endregion

        #region Implementation
        /// <summary>
        /// a helper method to return the <see cref="BarViewModel" /> faster
        /// </summary>
        /// <param name="dataValue">the data obsecrvation index to set the bar chart text</param>
        /// <returns>the bar view model associated with this y observation</returns>
        private BarViewModel GetBarVM(IComparable dataValue)
        {
            // The axis value is rounded to the nearest integer, so a tick at 1.4 maps to bar 1 and
            // 1.6 to bar 2.
            int index = Convert.ToInt32(dataValue);
            // Ticks outside the bar range fall back to the plain numeric label instead of
            // throwing.
            if (index < 0 || index >= _barViewModels.Count)
                return null;

            // return the bar view model based on the index 
            return _barViewModels?[index];
        }
        #endregion
    }
}
