using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Obtanix.ToolKit.ColorRepresentations;


namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Provides the bar color based on the high and low threshold and return it to the renderable series
    /// </summary>
    internal class BarPalletProvider : IStrokePaletteProvider, IFillPaletteProvider, IDisposable
    {
        #region Fields
        /// <summary>
        /// The private instance of the bar chart view model
        /// </summary>
        private readonly BarChartViewModel _barChartViewModel;
        /// <summary>
        /// the instance of the data series to retrieve the y values from
        /// </summary>
        private XyDataSeries<double, double> _dataSeries;
        #endregion

        #region Constructors
        /// <summary>
        /// Holds a handler on the chart view model until Dispose; the brush cache is cleared from
        /// that handler.
        /// </summary>
        public BarPalletProvider(BarChartViewModel barChartViewModel)
        {
            _barChartViewModel = barChartViewModel;
            _barChartViewModel.PropertyChanged += _barChartViewModel_PropertyChanged;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// dispose of the bar pallet provider
        /// </summary>
        public void Dispose()
        {
            // Removes the only subscription; without it the chart view model keeps this provider
            // and its brush cache alive.
            _barChartViewModel.PropertyChanged -= _barChartViewModel_PropertyChanged;
        }
        #endregion

        #region IStrokePaletteProvider and IFillPaletteProvider
        /// <summary>
        /// a <see href="https://scichart.com/documentation/wpf-chart-2d/v6.5/creating-a-wpf-chart/#scichartsurface-exports-the-following-methods-and-events-used-for-loading-large-datasets-with-progress">helper method</see> to exports the void OnBeginSeriesDraw method
        /// </summary>
        /// <param name="rSeries">the instance of the renderable series</param>
        public void OnBeginSeriesDraw(IRenderableSeries rSeries)
        {
            // The y values are captured once per series draw; OverrideStrokeColor reads them by
            // index, so it relies on this call having run first for the same series.
            _dataSeries = (XyDataSeries<double, double>)rSeries.DataSeries;
        }

        /// <summary>
        /// a <see href="https://scichart.com/documentation/wpf-chart-2d/v6.5/configuring-axis-and-styling/data-point-selection-paletteprovider-api/#renderableseries-styling-api-for-color-ramps">helper method</see> that returns
        /// the fill color for the points based on the outline color and transparentcy 
        /// </summary>
        /// <param name="rSeries"> the instance of the renderable series to retrieve the stroke brush</param>
        /// <param name="index">the index to retrieve the y value from the renderable series data seress</param>
        /// <param name="metadata"> the meta data that would like to be set to the the stroke brush</param>
        /// <returns></returns>
        public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            // The fill is derived from the stroke color so that bar outline and fill always change
            // at the same thresholds.
            Color color = OverrideStrokeColor(rSeries, index, metadata).Value;

            // check to see if the dictionary has the key 
            if ( !_brushDictionary.ContainsKey(color))
            {
                // create the bar gradient effect
                var gradient = new GradientStopCollection()
                {
                    // the top color
                    new GradientStop(new Color{ A=150, B=color.B, G=color.G, R=color.R}, 0.5),
                    // the bottom color
                    new GradientStop(color, 1)
                };

                // add the color and its gradient
                _brushDictionary.Add(color, new LinearGradientBrush(gradient, 0.0));
            }

            // return the gradient brush
            return _brushDictionary[color];
        }

        /// <summary>
        /// a <see href="https://scichart.com/documentation/wpf-chart-2d/v6.5/configuring-axis-and-styling/data-point-selection-paletteprovider-api/#renderableseries-styling-api-for-point-selection">helper method</see> that returns
        /// the stroke color for the points based on the y value
        /// </summary>
        /// <param name="rSeries"> the instance of the renderable series to retrieve the stroke brush</param>
        /// <param name="index">the index to retrieve the y value from the renderable series data seress</param>
        /// <param name="metadata"> the meta data that would like to be set to the the stroke brush</param>
        /// <returns>return the serializable color as a media color</returns>
        public Color? OverrideStrokeColor(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            // figure out the color 
            SerializableColor serializableColor = FindCurrentColor(_dataSeries.YValues[index]);

            // make serializable color media color for the stroke color
            return Color.FromArgb(serializableColor.A, serializableColor.R, serializableColor.G, serializableColor.B);
        }
        #endregion

        #region Color Handling
        /// <summary>
        /// Finds the current color based on the value and the below and above colors
        /// </summary>
        /// <param name="value">the value of the y coordinate</param>
        /// <returns>the color that this value is in the range of</returns>
        private SerializableColor FindCurrentColor(double value)
        {
            SerializableColor currentColor = _barChartViewModel.BarChartDescriptor.BarColor;
            // The lowest visible value seeds the threshold search; each threshold may raise it
            // through the ref argument so later thresholds compare against the highest one already
            // passed.
            double thresholdValue = _barChartViewModel.LowValue.Value;

            // find the thresholds within the upper and lower bounds of the graph 
            foreach (ThresholdLineAnnotationViewModel threshold in _barChartViewModel.BarChartAnnotations.OfType<ThresholdLineAnnotationViewModel>())
            {
                // Thresholds outside the visible low..high range are skipped, so a line that is
                // off the chart never recolors a bar.
                if ( threshold.Value >= _barChartViewModel.LowValue.Value &&
                     threshold.Value <= _barChartViewModel.HighValue.Value)
                {
                    // check if this point contains 
                    currentColor = threshold.CheckThresholdColor(value, ref thresholdValue, currentColor);
                }
            }
            
            // return the current color
            return currentColor;
        }

        /// <summary>
        /// Clear the color dictionary when we have update color
        /// </summary>
        /// <param name="sender">the <see cref="BarChartViewModel"/></param>
        /// <param name="e">the property name that has change</param>
        private void _barChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Brushes are cached per stroke color, so a change to the base or above color empties
            // the cache and brushes are rebuilt on the next draw.
            if (e.PropertyName == nameof(_barChartViewModel.BarChartDescriptor.BarColor) ||
                e.PropertyName == "AboveColor")
            {
                // Clearing is enough; the next OverrideFillBrush call recreates any brush that is
                // still needed.
                _brushDictionary.Clear();
            }
        }
        #endregion

        #region Members
        /// <summary>
        /// The color dictionary
        /// </summary>
        IDictionary<Color, LinearGradientBrush> _brushDictionary = new Dictionary<Color, LinearGradientBrush>();
        #endregion
    }
}
