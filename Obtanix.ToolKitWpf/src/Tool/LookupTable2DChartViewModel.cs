/*
 * Charts a single-index lookup table as one XY series, with the index array on X and the output
 * array on Y, and marks an operating point computed from a separate input parameter. GetParameter
 * resolves the table from the parameter document, records its first input parameter and a polling
 * group for it, and hands back the first index array as the component's parameter.
 * SecurityLevelChanged attaches value-update handlers to both arrays and the input only when
 * neither array is read-restricted, and ParametersUnavailable detaches them. Each update
 * recomputes the operating point by linear interpolation inside the bracketing table segment.
 * Descriptor property changes are turned into property notifications or passed to the two array
 * descriptors.
 */
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKitWpf.Tool
{
    public class LookupTable2DChartViewModel : SingleParameterComponentViewModel
    {
        #region Members

        private readonly LookupTable2DChartDescriptor _chartDescriptor;
        /// <summary>
        /// Descriptor for the index grid. Its getters read _lookupTableParameter lazily, so the
        /// array name becomes available once GetParameter has set the table. Dispose disposes it
        /// and then sets it to null.
        /// </summary>
        private ArrayGridDescriptor _xArrayDataDescriptor;
        private ArrayGridDescriptor _yArrayDataDescriptor;
        /// <summary>
        /// Set by GetParameter and cleared by ParametersUnavailable. Members that read it check it
        /// for null first, except UpdateOperatingPoint and the polling-group update, which reach it
        /// through a non-null _inputParameter.
        /// </summary>
        private Obtanix.DataAccess.LookupTableParameter _lookupTableParameter;
        /// <summary>
        /// The value looked up in the index array to place the operating point. It is taken from
        /// the table's first input parameter name and stays null when that name or the parameter is
        /// missing.
        /// </summary>
        private IBasicParameter _inputParameter;
        /// <summary>
        /// Kept so the input can later be removed from the same group it was added to before a new
        /// group is fetched.
        /// </summary>
        private IParameterPollingGroup _inputParameterPollingGroup;
        /// <summary>
        /// The input value last used for the operating point, which lets InputChanged skip repeated
        /// values. It is reset on security changes and when parameters become unavailable, so the
        /// next update always recomputes.
        /// </summary>
        private TextValue _cachedInputParamValue;

        #endregion

        #region Construction / Destruction

        public LookupTable2DChartViewModel(LookupTable2DChartDescriptor chartDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(chartDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _chartDescriptor = chartDescriptor;
            Initialize();

            // The descriptors take getters rather than values, so names, number formats, update
            // settings and help text are read from the chart descriptor and the current table each
            // time they are queried. The index array name is null until a table has been resolved.
            _xArrayDataDescriptor = new ArrayGridDescriptor(
				() => _lookupTableParameter?.IndexArrays[0].Name,
				() => chartDescriptor.IndexNumberFormat,
				() => chartDescriptor.UpdateIndexContinuously,
				() => chartDescriptor.UpdateIndexPriority,
				() => DeviceName,
				() => chartDescriptor.IndexHelpInformation, -1);

            XDataViewModel = new ArrayDataViewModel(_xArrayDataDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);

            _yArrayDataDescriptor = new ArrayGridDescriptor(
                () => _lookupTableParameter?.OutputArray.Name,
                () => chartDescriptor.OutputNumberFormat,
                () => chartDescriptor.UpdateOutputContinuously,
                () => chartDescriptor.UpdateOutputPriority,
                () => DeviceName,
                () => chartDescriptor.OutputHelpInformation, -1);

            YDataViewModel = new ArrayDataViewModel(_yArrayDataDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);

            // The help button is built from the output array's view model.
            HelpButtonViewModel = new LookupTableHelpButtonViewModel(YDataViewModel, serviceProvider);

            // A single series that plots the X data view model against the Y data view model.
            XYSeriesViewModels.Add(new XYSeriesViewModel(_chartDescriptor, XDataViewModel, YDataViewModel));
        }

        public override void Dispose()
        {
            base.Dispose();

            // The base class is disposed first, then the descriptors, the array view models, the
            // help button and every series, after which the series list is emptied.
            _xArrayDataDescriptor?.Dispose();
            _yArrayDataDescriptor?.Dispose();
			XDataViewModel?.Dispose();
			YDataViewModel?.Dispose();
            HelpButtonViewModel?.Dispose();

            foreach (var item in XYSeriesViewModels)
            {
                item.Dispose();
            }

            XYSeriesViewModels.Clear();

            _xArrayDataDescriptor = null;
            _yArrayDataDescriptor = null;
        }

        #endregion

        #region Properties

        public ObservableCollection<XYSeriesViewModel> XYSeriesViewModels { get; } = new ObservableCollection<XYSeriesViewModel>();

        /// <summary>
        /// Combines label and units, for example label "Speed" and units "rpm" give "Speed (rpm)".
        /// </summary>
        public string HorizontalTitle => $"{_chartDescriptor.IndexLabel} ({_chartDescriptor.IndexUnits})";

        public string VerticalTitle => $"{_chartDescriptor.OutputLabel} ({_chartDescriptor.OutputUnits})";

        public AutoRange AutoScale
        {
            // The descriptor stores a bool. Any AutoRange other than Always is stored as false and
            // reads back as Never.
            get { return _chartDescriptor.AutoScale ? AutoRange.Always : AutoRange.Never; }

            set { _chartDescriptor.AutoScale = value == AutoRange.Always; }
        }

        public IRange VerticalRange
        {
            // The scale limits are stored as float and widened to double here. The setter narrows
            // Min and Max back to float, so precision beyond single is lost on a round trip.
            get { return RangeFactory.NewRange((double)_chartDescriptor.ScaleLow, (double)_chartDescriptor.ScaleHigh); }

            set
            {
                _chartDescriptor.ScaleLow = Convert.ToSingle(value.Min);
                _chartDescriptor.ScaleHigh = Convert.ToSingle(value.Max);
            }
        }

        public MatchCollection HighlightedHorizontalTitleText
        {
            get
            {
                // Runs the highlighted property's regex over the whole "label (units)" title, so
                // match positions refer to that combined string. It returns null, meaning no
                // highlight, when nothing is highlighted or another property is highlighted.
                if (_chartDescriptor.HighlightedProperty != null && (_chartDescriptor.HighlightedProperty.PropertyName == "IndexLabel" || _chartDescriptor.HighlightedProperty.PropertyName == "IndexUnits"))
                {
                    return _chartDescriptor.HighlightedProperty.Regex.Matches(HorizontalTitle);
                }

                return null;
            }
        }

        public MatchCollection HighlightedVerticalTitleText
        {
            get
            {
                if (_chartDescriptor.HighlightedProperty != null && (_chartDescriptor.HighlightedProperty.PropertyName == "OutputLabel" || _chartDescriptor.HighlightedProperty.PropertyName == "OutputUnits"))
                {
                    return _chartDescriptor.HighlightedProperty.Regex.Matches(VerticalTitle);
                }

                return null;
            }
        }

        public ArrayDataViewModel XDataViewModel
        {
            get;
        }

        public ArrayDataViewModel YDataViewModel
        {
            get;
        }

        public LookupTableHelpButtonViewModel HelpButtonViewModel
        {
            get;
        }

        public SerializableColor OperatingPointColor => _chartDescriptor.OperatingPointColor;

        /// <summary>
        /// True only when the table, its first index array, the output array and the input
        /// parameter all exist and all hold values. Read restriction is not checked here.
        /// </summary>
        public bool ShowOperatingPoint => _lookupTableParameter != null && _lookupTableParameter.IndexArrays[0] != null && _lookupTableParameter.IndexArrays[0].IsValued
                                          && _lookupTableParameter.OutputArray != null && _lookupTableParameter.OutputArray.IsValued
                                          && _inputParameter != null && _inputParameter.IsValued;

        /// <summary>
        /// Set only by UpdateOperatingPoint. It keeps its previous value when an input falls
        /// outside the table.
        /// </summary>
        public double OperatingPointX
        {
            private set;
            get;
        }

        public double OperatingPointY
        {
            private set;
            get;
        }

        public string VerticalTextFormatting => _chartDescriptor.OutputNumberFormat.ToString();

        public string HorizontalTextFormatting => _chartDescriptor.IndexNumberFormat.ToString();
        /// <summary>
        /// Continuous updating follows the output array's setting, not the index array's.
        /// </summary>
        public override bool UpdateContinuously => _chartDescriptor.UpdateOutputContinuously;

        #endregion

        #region Overrides of ComponentViewModelBase

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Accepts a parameter only once a table with exactly one index has been resolved and
            // the parameter's data type is an array.
            return _lookupTableParameter != null && _lookupTableParameter.Descriptor.IndexCount == 1 && parameter.Descriptor.DataTypeDescriptor is IArrayDescriptor;
        }

        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            // Returns null when the document has no table of this name. In that case no input
            // parameter or polling group is set up.
            _lookupTableParameter = paramDocument.GetTableParameter(ParameterName);
            if (_lookupTableParameter == null)
            {
                return null;
            }

            if (_lookupTableParameter.InputParameterNames[0] != null)
            {
                _inputParameter = paramDocument.Parameter(_lookupTableParameter.InputParameterNames[0]);
                if (_inputParameter != null)
                {
                    // Only the group is fetched here. Subscribing and adding the input to the
                    // group happen in SecurityLevelChanged.
                    var pollingGroupProvider = PollingGroupProvider();
                    _inputParameterPollingGroup = pollingGroupProvider.GetParameterPollingGroup(_chartDescriptor.UpdateInputParameterPriority);
                }
            }

            return _lookupTableParameter.IndexArrays[0];
        }

        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
        {
            base.ParametersUnavailable(pollingGroupProvider);
            _cachedInputParamValue = null;

            if (_inputParameter != null)
            {
                // Handlers are removed before the references are set to null, because after that
                // they could no longer be reached.
                _inputParameter.ValueUpdated -= InputChanged;
                _inputParameter.RemoveFromPollingGroup(_inputParameterPollingGroup, this);
                _inputParameter = null;
            }
            _inputParameterPollingGroup = null;

            if (_lookupTableParameter != null)
            {
                if (_lookupTableParameter.IndexArrays[0] != null)
                {
                    _lookupTableParameter.IndexArrays[0].ValueUpdated -= ArrayChanged;
                }

                if (_lookupTableParameter.OutputArray != null)
                {
                    _lookupTableParameter.OutputArray.ValueUpdated -= ArrayChanged;
                }

                _lookupTableParameter = null;
            }

            // Notifies the view, since ShowOperatingPoint is now false.
            SignalPropertyChanged("ShowOperatingPoint");
        }

        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            base.SecurityLevelChanged(pollingGroupProvider);
            _cachedInputParamValue = null;
            if (_lookupTableParameter == null)
            {
                return;
            }

            // Handlers are always removed before they may be added again, so repeated calls never
            // attach duplicates. This branch assumes the first index array and the output array
            // are non-null whenever the table is set.
            _lookupTableParameter.IndexArrays[0].ValueUpdated -= ArrayChanged;
            _lookupTableParameter.OutputArray.ValueUpdated -= ArrayChanged;
            if (_inputParameter != null)
            {
                _inputParameter.ValueUpdated -= InputChanged;
                _inputParameter.RemoveFromPollingGroup(_inputParameterPollingGroup, this);
            }

            // Updates are reattached only when both arrays are readable. Otherwise they stay
            // detached and the operating point keeps its last value.
            if (!_lookupTableParameter.IndexArrays[0].IsReadRestricted && !_lookupTableParameter.OutputArray.IsReadRestricted)
            {
                _lookupTableParameter.IndexArrays[0].ValueUpdated += ArrayChanged;
                _lookupTableParameter.OutputArray.ValueUpdated += ArrayChanged;
                if (_inputParameter != null)
                {
                    _inputParameter.ValueUpdated += InputChanged;
                    // A fresh group is taken from the provider passed in, at the current input
                    // priority.
                    _inputParameterPollingGroup = pollingGroupProvider.GetParameterPollingGroup(_chartDescriptor.UpdateInputParameterPriority);
                    _inputParameter.AddToPollingGroup(_inputParameterPollingGroup, this);
                }
            }

            SignalPropertyChanged("ShowOperatingPoint");
        }

        public override void Unregister(ParameterDocumentUserRegistry registry)
        {
            base.Unregister(registry);
			// The array view models own their grids' registrations, so registration is forwarded
			// to both.
			XDataViewModel.Unregister(registry);
			YDataViewModel.Unregister(registry);
        }

		public override void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
		{
			base.Register(registry, pollingGroupProvider);
		    XDataViewModel.Register(registry, pollingGroupProvider);
		    YDataViewModel.Register(registry, pollingGroupProvider);
		}

        /// <summary>
        /// Called when UpdateInputParameterPriority changes. It moves the input from its old
        /// polling group to one matching the new priority and resubscribes only when both arrays
        /// are readable.
        /// </summary>
        protected void UpdateInputParameterPollingGroup()
        {
            if (_inputParameter == null)
            {
                return;
            }

            _inputParameter.ValueUpdated -= InputChanged;
            _inputParameter.RemoveFromPollingGroup(_inputParameterPollingGroup, this);

            var pollingGroupProvider = PollingGroupProvider();
            _inputParameterPollingGroup = pollingGroupProvider.GetParameterPollingGroup(_chartDescriptor.UpdateInputParameterPriority);

            if (!_lookupTableParameter.IndexArrays[0].IsReadRestricted && !_lookupTableParameter.OutputArray.IsReadRestricted)
            {
                _inputParameter.ValueUpdated += InputChanged;
                _inputParameter.AddToPollingGroup(_inputParameterPollingGroup, this);
            }
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
        }

        protected override void ParameterUnassigned()
        {
        }

        private void ArrayChanged(IUpdateValue parameter)
        {
            // Any update to either array recomputes the point. Unlike input updates, array updates
            // do not check the cached value.
            if (!ShowOperatingPoint)
            {
                return;
            }

            UpdateOperatingPoint();
        }

        private void InputChanged(IUpdateValue parameter)
        {
            if (!ShowOperatingPoint)
            {
                return;
            }

            // Recalculation is skipped only when the update came from the input and its text
            // equals the value last used. With a cleared cache, every update recomputes.
            if ((parameter == _inputParameter) && (_cachedInputParamValue != null) && _inputParameter.TextValue.Equals(_cachedInputParamValue))
            {
                return;
            }

            UpdateOperatingPoint();
        }

        private void UpdateOperatingPoint()
        {
            // The value is cached before the range check, so an out-of-range input is not
            // re-examined until it changes.
            _cachedInputParamValue = _inputParameter.TextValue;
            int index = _lookupTableParameter.IndexArrays[0].AscendingLookup(_inputParameter.TextValue, false);
            // The lookup result is treated as the upper end of the segment from index-1 to index,
            // so it must lie in 1..Size-1. For example, with a 3-element index array, a result of
            // 2 uses elements 1 and 2. A result of 0 or Size returns without updating the point or
            // raising notifications.
            if (index <= 0 || index > (_lookupTableParameter.IndexArrays[0].Size - 1))
            {
                return;
            }

            OperatingPointX = _inputParameter.TextValue.AsDouble();
            OperatingPointY = Interpolate(OperatingPointX,
                _lookupTableParameter.IndexArrays[0].TextValue.Elements[index - 1].AsDouble(),
                _lookupTableParameter.OutputArray.TextValue.Elements[index - 1].AsDouble(),
                _lookupTableParameter.IndexArrays[0].TextValue.Elements[index].AsDouble(),
                _lookupTableParameter.OutputArray.TextValue.Elements[index].AsDouble());
            SignalPropertyChanged("OperatingPointX");
            SignalPropertyChanged("OperatingPointY");
            SignalPropertyChanged("ShowOperatingPoint");
        }

        private double Interpolate(double xValue, double x1, double y1, double x2, double y2)
        {
            // Straight-line interpolation between (x1, y1) and (x2, y2). For example, x1=10,
            // y1=100, x2=20, y2=200 and xValue=15 give 100 + (100/10)*5 = 150. Equal x1 and x2
            // give an infinite or NaN slope rather than an exception, because the arithmetic is
            // double.
            double xRatio = x2 - x1;
            double yRatio = y2 - y1;

            return y1 + ((yRatio / xRatio) * (xValue - x1));
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // Each property name is checked independently. Titles, formats, range and highlights
            // raise view notifications, while update and format settings are passed to the
            // matching array descriptor.
            if (e.PropertyName == "IndexLabel" || e.PropertyName == "IndexUnits")
            {
                SignalPropertyChanged(nameof(HorizontalTitle));
            }

            if (e.PropertyName == "OutputLabel" || e.PropertyName == "OutputUnits")
            {
                SignalPropertyChanged(nameof(VerticalTitle));
            }

            if (e.PropertyName == "UpdateIndexContinuously")
            {
                _xArrayDataDescriptor.UpdateContinuouslyChanged();
            }

            if (e.PropertyName == "UpdateOutputContinuously")
            {
                _yArrayDataDescriptor.UpdateContinuouslyChanged();
            }

            if (e.PropertyName == "UpdateIndexPriority")
            {
                _xArrayDataDescriptor.UpdatePriorityChanged();
            }

            if (e.PropertyName == "UpdateOutputPriority")
            {
                _yArrayDataDescriptor.UpdatePriorityChanged();
            }

			if (e.PropertyName == "UpdateInputParameterPriority")
			{
				// A change to the input priority rebuilds the input's polling group rather than
				// notifying the view.
				UpdateInputParameterPollingGroup();
			}

            if (e.PropertyName == "IndexNumberFormat")
            {
                _xArrayDataDescriptor.NumberFormatChanged();
                SignalPropertyChanged(nameof(HorizontalTextFormatting));
            }

            if (e.PropertyName == "OutputNumberFormat")
            {
                _yArrayDataDescriptor.NumberFormatChanged();
                SignalPropertyChanged(nameof(VerticalTextFormatting));
            }

            if (e.PropertyName == "ScaleLow" || e.PropertyName == "ScaleHigh")
            {
                SignalPropertyChanged(nameof(VerticalRange));
            }

            if (e.PropertyName == "HighlightedProperty")
            {
                SignalPropertyChanged(nameof(HighlightedHorizontalTitleText));
                SignalPropertyChanged(nameof(HighlightedVerticalTitleText));
            }
        }

		#endregion
	}
}
