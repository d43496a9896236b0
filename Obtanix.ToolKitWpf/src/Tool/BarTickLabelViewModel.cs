using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using System.ComponentModel;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Creates the segment label texts
    /// </summary>
    public class BarTickLabelViewModel : NumericTickLabelViewModel, IDisposable
    {
        #region Fields
        private readonly BarViewModel _barVM;
        #endregion

        #region Constructors
        public BarTickLabelViewModel(BarViewModel barViewModel)
        {
            _barVM = barViewModel;
            // The bar holds this label through the handler until Dispose runs; BarsLabelProvider
            // disposes its cached labels.
            _barVM.PropertyChanged += BarPropertyChanged;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Disposes the segment label view model
        /// </summary>
        public void Dispose()
        {
            _barVM.PropertyChanged -= BarPropertyChanged;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the text of the UI
        /// </summary>
        public string Text
        {
            get { return _barVM.Label.ToString(); }
        }

        /// <summary>
        /// Returns the matched string collection from the parameter value
        /// </summary>
        public MatchCollection HighlightedText
        {
            get { return _barVM.HighlightedText; }
        }

        /// <summary>
        /// Returns true if the bar is enabled
        /// </summary>
        public bool IsEnabled
        {
            // Any status other than NotAvailable counts as enabled.
            get { return _barVM.Status != ParameterStatus.NotAvailable; }
        }
        #endregion

        #region Feedback
        /// <summary>
        /// Determines whether the specified bar is same as the segment bar from the Segment boundary view model or reference line view model 
        /// </summary>
        /// <param name="bar">Bar to be compared</param>
        /// <returns>Returns true if the specified bar is same as the segment bar from the SegmentViewModel</returns>
        public bool IsForBar(Bar bar)
        {
            return _barVM.IsForBar( bar );
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Updates when there are changes to the Text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BarPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a highlight change re-raises HighlightedText; the three checks are independent,
            // so one name can match at most one of them.
            if (e.PropertyName.Equals(nameof(Bar.HighlightedProperty)))
            {
                OnPropertyChanged(nameof(HighlightedText));
            }

            // update UI if the text has been changed
            if (e.PropertyName.Equals(nameof(BarViewModel.Label)))
            {
                OnPropertyChanged(nameof(Text));
            }

            // update enabled if the parameter status has been changed
            if (e.PropertyName.Equals(nameof(BarViewModel.Status)))
            {
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        #endregion
    }
}
