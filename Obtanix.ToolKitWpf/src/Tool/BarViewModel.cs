using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// The view model for the controlparameterbars inside the bar chart control
    /// </summary>
    public class BarViewModel : SingleParameterComponentViewModel
    {
        #region Fields
        private readonly Bar _bar;

        private readonly BarChartDescriptor _barChartDescriptor;

        private readonly BarChartViewModel _barChartViewModel;

        private IBasicOrArrayParameter _parameter;

        private Action _connectedUnitsDiffer;
        #endregion

        #region Constructors
        public BarViewModel(Bar bar, int barIndex, BarChartDescriptor barChartDescriptor, BarChartViewModel barChartViewModel,
            Action connectedUnitsDiffer, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, 
            IServiceProvider serviceProvider, IUserInteraction userInteraction) : 
            base(bar, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _bar = bar;

            _barChartDescriptor = barChartDescriptor;
            // The handler keeps this view model reachable from the shared chart descriptor until
            // Dispose unsubscribes it.
            _barChartDescriptor.PropertyChanged += BarChartDescriptorPropertyChanged;

            _barChartViewModel = barChartViewModel;

            _connectedUnitsDiffer = connectedUnitsDiffer;

            BarIndex = barIndex;

            // Runs last so every field it may use is already assigned.
            Initialize();
        }

        /// <summary>
        /// Overrides dispose
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _barChartDescriptor.PropertyChanged -= BarChartDescriptorPropertyChanged;

            // Dropping the callback means a parameter assignment after disposal cannot reach the
            // chart.
            _connectedUnitsDiffer = null;
        }
        #endregion

        #region Properties
        public string Label
        {
            get { return _bar.Label.ToString(); }
        }

        public MatchCollection HighlightedText
        {
            get
            {
                // Highlight matches apply only when the highlighted property is Label; otherwise
                // there is nothing to mark.
                if (_bar.HighlightedProperty?.PropertyName == nameof(Bar.Label))
                {
                    return _bar.HighlightedProperty.MatchingTextValues;
                }

                return null;
            }
        }

        public override bool UpdateContinuously
        {
            get { return true; }
        }

        public override Priority UpdatePriority
        {
            get { return _barChartDescriptor.UpdatePriority; }
        }
        #endregion

        #region FormattedValueAsString

        /// <summary>
        ///     Returns the RawValueAsString if there is a parameter bound, since OutputBars can be viewed as
        ///     read-only parameters displayed within a IValueCheck control.
        /// </summary>
        public string FormattedValueAsString
        {
            get
            {
                // An empty string hides the value when display is off or the parameter has no
                // readable value.
                if ( !_barChartDescriptor.DisplayChartValues || _parameter == null || !_parameter.IsValued || _parameter.IsReadRestricted)
                    return string.Empty;

                if (_parameter.TextValue.IsNumeric)
                {
                    double value = _parameter.TextValue.AsDouble();
                    // NumberFormat is a .NET numeric format string; for example "F1" turns 12.345
                    // into "12.3".
                    return value.ToString( _barChartDescriptor.NumberFormat.ToString() );
                }
                else 
                {
                    // Non-numeric text is treated as an enumeration entry and shown by its display
                    // string.
                    return _bar.Enumeration.GetDisplayString(_parameter.TextValue.AsString());
                }
            }
        }
        #endregion Properties

        #region Chart Bar Properties
        /// <summary>
        /// Gets the bar value
        /// </summary>
        public double Value
        {
            get 
            {
                // NaN marks a missing value so no bar is drawn for an unbound, unvalued or
                // read-restricted parameter.
                if (_parameter == null || !_parameter.IsValued || _parameter.IsReadRestricted)
                    return Double.NaN;

                if (_parameter.TextValue.IsNumeric)
                {
                    return _parameter.TextValue.AsDouble();
                }
                else
                {
                    // Non-numeric values are assumed to be enumerated integers and converted to
                    // their integer value.
                    var enumeratedIntegerDescriptor = (EnumeratedIntegerDescriptor)_parameter.Descriptor.DataTypeDescriptor;
                    return enumeratedIntegerDescriptor.Enumeration.GetValue(_parameter.TextValue);
                }
            }
        }

        /// <summary>
        /// Calculates the label placement based on the value, the low value and the high value of the chart,
        /// keeping the label below the top 10% of the range
        /// </summary>
        public double LabelLocationValue
        {
            get
            {
                // no need to call calculate if there is no parameter, there is no bar on the screen and the setting is active
                if (_parameter == null || !_parameter.IsValued || _parameter.IsReadRestricted)
                    return Double.NaN;

                double value = _parameter.TextValue.IsNumeric ? _parameter.TextValue.AsDouble() : ((EnumeratedIntegerDescriptor)_parameter.Descriptor.DataTypeDescriptor).Enumeration.GetValue( _parameter.TextValue );
                // Values below the low bound are pinned to it so the label stays on the chart.
                if (value < _barChartViewModel.LowValue.Value)
                    return _barChartViewModel.LowValue.Value;

                // Caps the label at 90% of the range; with low 0 and high 200 the cap is 180, so a
                // value of 195 places its label at 180.
                double upperBound = _barChartViewModel.HighValue.Value - (_barChartViewModel.HighValue.Value - _barChartViewModel.LowValue.Value) * 0.10;
                if (value > upperBound)
                    return upperBound;

                return value;
            }
        }

        /// <summary>
        /// Gets whether the chart is rotated (vertical orientation)
        /// </summary>
        public bool ChartRotated
        {
            get { return _barChartDescriptor.Orientation == ChartOrientation.Vertical; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Compares two bar from <see cref="Bar"/>
        /// </summary>
        /// <param name="bar">The bar that has calculated the Y coordinates for the segment boundary</param>
        /// <returns>True if that bar is the same as the bar from the <see cref="Bar"/> else false</returns>
        public bool IsForBar(Bar bar)
        {
            return bar == _bar;
        }

        /// <summary>
        /// Gets the units of the connected parameter
        /// </summary>
        /// <param name="currentUnits">the current units</param>
        /// <returns>the units of the parameter if they differ from the axis title, else the current units</returns>
        public string GetConnectedUnits(string currentUnits)
        {
            // The current units are kept when the parameter has none or they already match the
            // axis title.
            if (_parameter == null || string.IsNullOrWhiteSpace(_parameter.Descriptor.Units) ||
                _barChartDescriptor.GridAxisTitle.DefaultText.Equals(_parameter.Descriptor.Units))
                return currentUnits;

            return _parameter.Descriptor.Units;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Update the UI based on the value of the parameter and formatted value as string
        /// </summary>
        /// <param name="parameter"></param>
        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            base.SetValue(parameter);

            // update label 
            SignalPropertyChanged(nameof(Value));

            // update the y location as the data has been fetched
            SignalPropertyChanged(nameof(LabelLocationValue));

            // formate the value based on precision and inline with the satus and value
            SignalPropertyChanged(nameof(FormattedValueAsString));

            // update the rotation
            SignalPropertyChanged(nameof(ChartRotated));
        }
        
        /// <summary>
        /// Returns true if the parameter is Float, Integer, Enumerated Integer, or Fixed Real
        /// </summary>
        /// <param name="parameter">IBasicOrArrayParameter</param>
        /// <returns>Returns true if the parameter is Float, Integer, Enumerated Integer, or Fixed Real; false otherwise</returns>
        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            IDataTypeDescriptor descriptor = parameter.Descriptor.DataTypeDescriptor;
            // Enumerated integers pass here only if their descriptor derives from
            // IntegerDescriptor.
            return descriptor is FloatDescriptor || descriptor is IntegerDescriptor || descriptor is FixedRealDescriptor;
        }

        /// <summary>
        /// Handle the parameter  change
        /// </summary>
        /// <param name="parameter">IBasicOrArrayParameter</param>
        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            _parameter = parameter;

            // signal when the units of the parameter differ from the axis title
            if (!string.IsNullOrWhiteSpace(_parameter.Descriptor.Units) &&
                !_barChartDescriptor.GridAxisTitle.DefaultText.Equals(_parameter.Descriptor.Units))
            {
                // Called only when the units are set and differ from the axis title, so matching
                // units raise nothing.
                _connectedUnitsDiffer?.Invoke();
            }
        }

        /// <summary>
        /// Handle the parameter unassigned
        /// </summary>
        protected override void ParameterUnassigned()
        {
            // Clearing the reference makes Value return NaN and the formatted text empty.
            _parameter = null;

            // update y value 
            SignalPropertyChanged(nameof(Value));

            // update fornatted value 
            SignalPropertyChanged(nameof(FormattedValueAsString));
        }

        /// <summary>
        /// Repeats SetValue with the same value to update security level for UpdateLabel, RawValueText and UpdateYLocation.
        /// Subclasses can instead use OnParameterSecurityLevelChanged to minimize redundant checks against ParameterStatus.
        /// </summary>
        protected override void SecurityLevelChanged()
        {
            // Read restriction can change with the security level, and Value and
            // FormattedValueAsString both check it.
            base.SecurityLevelChanged();

            // update label 
            SignalPropertyChanged(nameof(Value));

            // update fornatted value 
            SignalPropertyChanged(nameof(FormattedValueAsString));
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Updates the bar label based on bar chart descriptor properties
        /// </summary>
        /// <param name="sender">BarChartDescriptor</param>
        /// <param name="e">PropertyChangedEventArgs</param>
        private void BarChartDescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(BarChartDescriptor.NumberFormat)))
            {
                SignalPropertyChanged(nameof(FormattedValueAsString));
                // Returns early because a format change needs only the text refreshed.
                return;
            }

            // determine if we are updating the priority 
            if (e.PropertyName.Equals(nameof(BarChartDescriptor.UpdatePriority)))
            {
                // Priority decides the polling group, so the subscription is rebuilt when it
                // changes.
                UpdatePollingGroup();
            }
        }
        #endregion

        #region Members
        /// <summary>
        /// Gets the index of this bar
        /// </summary>
        public IComparable BarIndex { get; }
        #endregion
    }
}
