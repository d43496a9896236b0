using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using System;
using System.ComponentModel;
using System.Windows;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    ///  Bar Chart bar label annotation view model.
    /// </summary>
    internal class BarLabelAnnotationViewModel : BaseAnnotationViewModel, IDisposable
    {
        #region Constructors
        /// <summary>
        /// Subscribes to the bar's change notifications; the bar holds a reference back to this
        /// instance until Dispose removes the handler.
        /// </summary>
        public BarLabelAnnotationViewModel(BarViewModel barViewModel)
        {
            BarViewModel = barViewModel;

            BarViewModel.PropertyChanged += BarViewModel_PropertyChanged;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the bar label annotation view model
        /// </summary>
        public void Dispose()
        {
            // Must run before the label is discarded, otherwise the bar keeps this view model
            // alive and keeps raising anchor updates on it.
            BarViewModel.PropertyChanged -= BarViewModel_PropertyChanged;
        }
        #endregion

        #region Properties
        public BarViewModel BarViewModel { get; }

        public VerticalAnchorPoint VerticalAnchorPoint
        {
            get
            {
                // Because the chart data labels are parallel to the orientation, we need to know what the orientation is.  
                return BarViewModel.ChartRotated ? VerticalAnchorPoint.Center : VerticalAnchorPoint.Bottom;
            }
        }

        public HorizontalAnchorPoint HorizontalAnchorPoint
        {
            get
            {
                // Because the chart data labels are parallel to the orientation, we need to know what the orientation is.  
                return BarViewModel.ChartRotated ? HorizontalAnchorPoint.Left : HorizontalAnchorPoint.Center;
            }
        }

        #endregion

        #region Overrides
        public override Type ViewType
        {
            get
            {
                return typeof(BarLabelAnnotationView);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Updates label anchoer points based on rotation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BarViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a rotation change moves the anchors, so other bar property changes are ignored
            // here.
            if (e.PropertyName.Equals(nameof(BarViewModel.ChartRotated)))
            {
                // Both anchor properties derive from ChartRotated, so both must be re-raised
                // together.
                OnPropertyChanged(nameof(VerticalAnchorPoint));
                OnPropertyChanged(nameof(HorizontalAnchorPoint));
            }
        }
        #endregion

    }
}
