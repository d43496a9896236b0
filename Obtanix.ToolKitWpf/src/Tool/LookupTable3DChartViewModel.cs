/*
 * Drives a 3D surface chart of a two-index lookup table, plus a marker for the table's current
 * operating point. Three ArrayDataViewModels supply the vertical index array, the horizontal index
 * array and the output array. Whenever any of them reports a value,
 * ArrayDataViewModel_ValueUpdated rebuilds a non-uniform grid series from all three, with the
 * vertical index on the chart's X axis, the horizontal index on Z and the output on Y. The table's
 * input parameters are looked up in GetParameter and are subscribed and placed in polling groups
 * by SecurityLevelChanged. Each change to an input runs a bilinear interpolation that moves the
 * single marker. Most chart settings read and write straight through to the
 * LookupTable3DChartDescriptor, and DescriptorPropertyChanged turns descriptor changes into
 * property notifications or polling-group moves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    public class LookupTable3DChartViewModel : SingleParameterComponentViewModel
    {
        /// <summary>
        /// Source of every setting that is not live data: axis labels, units, number formats,
        /// camera angles, mesh flags, scale limits and polling priorities are all read from or
        /// written to this object.
        /// </summary>
        private readonly LookupTable3DChartDescriptor _chartDescriptor;
        /// <summary>
        /// Descriptors for the three arrays. Each receives lambdas, so the array name and settings
        /// are read when needed, which is after GetParameter has set _lookupTableParameter. Dispose
        /// disposes them and sets them to null.
        /// </summary>
        private ArrayGridDescriptor _horzArrayDataDescriptor;
        private ArrayGridDescriptor _outputArrayDataDescriptor;
        private ArrayGridDescriptor _vertArrayDataDescriptor;

        /// <summary>
        /// Found by ParameterName in GetParameter; null before that and again after
        /// ParametersUnavailable, and the operating-point code returns early while it is null.
        /// </summary>
        private LookupTableParameter _lookupTableParameter;
        /// <summary>
        /// Live input values for the table: slot 0 (HorizontalIndex) and slot 1 (VerticalIndex). A
        /// slot stays null when the table has no name for it or the document has no parameter of
        /// that name.
        /// </summary>
        private IBasicParameter[] _inputParameters;
        /// <summary>
        /// Remembers which polling group each input parameter was given, so the same group can be
        /// passed back to RemoveFromPollingGroup later.
        /// </summary>
        private Dictionary<IBasicParameter, IParameterPollingGroup> _inputParameterPollingGroups;

        /// <summary>
        /// Holds the operating-point marker. UpdateOperatingPoint clears it before appending, so
        /// after that method it holds at most one point.
        /// </summary>
        private SciChart.Charting3D.Model.XyzDataSeries3D<double> _operatingPointDataSeries = new SciChart.Charting3D.Model.XyzDataSeries3D<double>();

        /// <summary>
        /// Surface data. It is null whenever any of the three arrays is unvalued, and it is
        /// replaced by a new object on every complete array update.
        /// </summary>
        private SciChart.Charting3D.Model.NonUniformGridDataSeries3D<double> _dataSeries;

        /// <summary>
        /// Actual step values of each index, read by the series' position lambdas. They start sized
        /// from the descriptors and are replaced with the polled values before each series is
        /// built.
        /// </summary>
        private double[] _verticalSteps;
        private double[] _horizontalSteps;

        /// <summary>
        /// Slot numbers shared by IndexArrays, InputParameterNames and _inputParameters.
        /// </summary>
        private const int HorizontalIndex = 0;
        private const int VerticalIndex = 1;
        /// <summary>
        /// Input values last used for an operating-point calculation, which let IndexChanged skip
        /// repeat work. They are reset to null whenever the parameters or the security level
        /// change, forcing a recalculation.
        /// </summary>
        private TextValue _cachedHorizInputParamValue;
        private TextValue _cachedVertInputParamValue;

        public LookupTable3DChartViewModel(LookupTable3DChartDescriptor chartDescriptor,
                                           ParameterDocumentUserRegistry registry,
                                           ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
                                           IServiceProvider serviceProvider,
                                           IUserInteraction userInteraction)
            : base(chartDescriptor,
                   registry,
                   pollingGroupProvider,
                   serviceProvider,
                   userInteraction)
        {
            _chartDescriptor = chartDescriptor;

            Initialize(); //set our ParameterName from the descriptor

            // The name lambdas use ?. because _lookupTableParameter is still null here; they yield
            // null until GetParameter has loaded the table. The vertical array is sized by the
            // descriptor's Rows.
            _vertArrayDataDescriptor = new ArrayGridDescriptor(() => _lookupTableParameter?.IndexArrays[VerticalIndex].Name,
                                                               () => chartDescriptor.VerticalIndexNumberFormat,
                                                               () => chartDescriptor.UpdateVerticalIndexContinuously,
                                                               () => chartDescriptor.UpdateVerticalIndexPriority,
                                                               () => DeviceName,
                                                               () => chartDescriptor.VerticalIndexHelpInformation,
                                                               chartDescriptor.Rows);
            // Placeholder sized to the descriptor's array size; ArrayDataViewModel_ValueUpdated
            // replaces it with the polled steps.
            _verticalSteps = new double[_vertArrayDataDescriptor.ArraySize];
            VerticalDataViewModel = new ArrayDataViewModel(_vertArrayDataDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);

            // The horizontal array is sized by Columns. Rows therefore follow the vertical index
            // and columns the horizontal index, which is the layout GetValueAt assumes.
            _horzArrayDataDescriptor = new ArrayGridDescriptor(() => _lookupTableParameter?.IndexArrays[HorizontalIndex].Name,
                                                               () => chartDescriptor.HorizontalIndexNumberFormat,
                                                               () => chartDescriptor.UpdateHorizontalIndexContinuously,
                                                               () => chartDescriptor.UpdateHorizontalIndexPriority,
                                                               () => DeviceName,
                                                               () => chartDescriptor.HorizontalIndexHelpInformation,
                                                               chartDescriptor.Columns);
            _horizontalSteps = new double[_horzArrayDataDescriptor.ArraySize];
            HorizontalDataViewModel = new ArrayDataViewModel(_horzArrayDataDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);

            _outputArrayDataDescriptor = new ArrayGridDescriptor(() => _lookupTableParameter?.OutputArray.Name,
                                                                 () => chartDescriptor.OutputNumberFormat,
                                                                 () => chartDescriptor.UpdateOutputContinuously,
                                                                 () => chartDescriptor.UpdateOutputPriority,
                                                                 () => DeviceName,
                                                                 () => chartDescriptor.OutputHelpInformation,
                                                                 -1);
            OutputDataViewModel = new ArrayDataViewModel(_outputArrayDataDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);

            HelpButtonViewModel = new LookupTableHelpButtonViewModel(OutputDataViewModel, serviceProvider);

            // All three arrays feed one handler. It builds the surface only once every array is
            // valued, so the order in which they arrive does not matter.
            VerticalDataViewModel.ValueUpdated += ArrayDataViewModel_ValueUpdated;
            HorizontalDataViewModel.ValueUpdated += ArrayDataViewModel_ValueUpdated;
            OutputDataViewModel.ValueUpdated += ArrayDataViewModel_ValueUpdated;
        }

        public override void Dispose()
        {
            // The descriptors are disposed before the view models built on them. The handlers are
            // removed before the child view models are disposed, so this object no longer reacts
            // to them.
            base.Dispose();

            _vertArrayDataDescriptor?.Dispose();
            _horzArrayDataDescriptor?.Dispose();
            _outputArrayDataDescriptor?.Dispose();

            VerticalDataViewModel.ValueUpdated -= ArrayDataViewModel_ValueUpdated;
            HorizontalDataViewModel.ValueUpdated -= ArrayDataViewModel_ValueUpdated;
            OutputDataViewModel.ValueUpdated -= ArrayDataViewModel_ValueUpdated;

            VerticalDataViewModel?.Dispose();
            HorizontalDataViewModel?.Dispose();
            OutputDataViewModel?.Dispose();

            HelpButtonViewModel?.Dispose();

            _vertArrayDataDescriptor = null;
            _horzArrayDataDescriptor = null;
            _outputArrayDataDescriptor = null;
        }

        #region Chart Properties

        /// <summary>
        /// Bindings learn of each new series, or of its removal, through
        /// SignalPropertyChanged(nameof(DataSeries)).
        /// </summary>
        public SciChart.Charting3D.Model.NonUniformGridDataSeries3D<double> DataSeries => _dataSeries;

        public SciChart.Charting3D.Model.IXyzDataSeries3D OperatingPointDataSeries => _operatingPointDataSeries;

        /// <summary>
        /// Titles take the form "Label (Units)". X carries the vertical index and Z the horizontal
        /// index, matching how the series is built.
        /// </summary>
        public string XAxisTitle => $"{_chartDescriptor.VerticalIndexLabel} ({_chartDescriptor.VerticalIndexUnits})";

        public string ZAxisTitle => $"{_chartDescriptor.HorizontalIndexLabel} ({_chartDescriptor.HorizontalIndexUnits})";

        public string YAxisTitle => $"{_chartDescriptor.OutputLabel} ({_chartDescriptor.OutputUnits})";

        /// <summary>
        /// The number formats follow the same axis mapping: X uses the vertical index format, Z the
        /// horizontal and Y the output.
        /// </summary>
        public string XAxisNumberFormat => _chartDescriptor.VerticalIndexNumberFormat.ToString();

        public string ZAxisNumberFormat => _chartDescriptor.HorizontalIndexNumberFormat.ToString();

        public string YAxisNumberFormat => _chartDescriptor.OutputNumberFormat.ToString();

        /// <summary>
        /// Returns the matches of the highlight regex in the X title only when the highlighted
        /// descriptor property is one of the two that make up that title; otherwise it returns
        /// null. The Z and Y versions below follow the same rule for their own titles.
        /// </summary>
        public System.Text.RegularExpressions.MatchCollection HighlightedXTitleText
        {
            get
            {
                if (_chartDescriptor.HighlightedProperty != null)
                {
                    if (_chartDescriptor.HighlightedProperty.PropertyName == nameof(_chartDescriptor.VerticalIndexLabel) ||
                        _chartDescriptor.HighlightedProperty.PropertyName == nameof(_chartDescriptor.VerticalIndexUnits))
                    {
                        return _chartDescriptor.HighlightedProperty.Regex.Matches(XAxisTitle);
                    }
                }

                return null;
            }
        }

        public System.Text.RegularExpressions.MatchCollection HighlightedZTitleText
        {
            get
            {
                if (_chartDescriptor.HighlightedProperty != null)
                {
                    if (_chartDescriptor.HighlightedProperty.PropertyName == nameof(_chartDescriptor.HorizontalIndexLabel) ||
                        _chartDescriptor.HighlightedProperty.PropertyName == nameof(_chartDescriptor.HorizontalIndexUnits))
                    {
                        return _chartDescriptor.HighlightedProperty.Regex.Matches(ZAxisTitle);
                    }
                }

                return null;
            }
        }

        public System.Text.RegularExpressions.MatchCollection HighlightedYTitleText
        {
            get
            {
                if (_chartDescriptor.HighlightedProperty != null)
                {
                    if (_chartDescriptor.HighlightedProperty.PropertyName == nameof(_chartDescriptor.OutputLabel) ||
                        _chartDescriptor.HighlightedProperty.PropertyName == nameof(_chartDescriptor.OutputUnits))
                    {
                        return _chartDescriptor.HighlightedProperty.Regex.Matches(YAxisTitle);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Camera and skirt settings pass straight through to the descriptor, so they are stored
        /// with it. These setters raise no change notification of their own.
        /// </summary>
        public double Pitch
        {
            get => _chartDescriptor.Pitch;
            set => _chartDescriptor.Pitch = value;
        }

        public double Yaw
        {
            get => _chartDescriptor.Yaw;
            set => _chartDescriptor.Yaw = value;
        }

        public double ZoomLevel
        {
            get => _chartDescriptor.ZoomLevel;
            set => _chartDescriptor.ZoomLevel = value;
        }

        public bool ShowSkirt
        {
            get => _chartDescriptor.ShowSkirt;
            set => _chartDescriptor.ShowSkirt = value;
        }

        /// <summary>
        /// Maps the three flags onto the library's drawing modes. Six combinations have their own
        /// branch. The other two, all flags off and wireframe with contours but no solid mesh, fall
        /// through to SolidMeshWithContours, the same result as all three on. Example: solid on,
        /// wireframe off and contours on gives ContourMesh.
        /// </summary>
        public SciChart.Charting3D.RenderableSeries.DrawMeshAs MeshDrawingOption
        {
            get
            {
                if (_chartDescriptor.ShowSolidMesh && _chartDescriptor.ShowWireframe && _chartDescriptor.ShowContours)
                {
                    return SciChart.Charting3D.RenderableSeries.DrawMeshAs.SolidMeshWithContours;
                }

                if (_chartDescriptor.ShowSolidMesh && _chartDescriptor.ShowWireframe && !_chartDescriptor.ShowContours)
                {
                    return SciChart.Charting3D.RenderableSeries.DrawMeshAs.SolidMeshWithWireframe;
                }

                if (_chartDescriptor.ShowSolidMesh && !_chartDescriptor.ShowWireframe && _chartDescriptor.ShowContours)
                {
                    return SciChart.Charting3D.RenderableSeries.DrawMeshAs.ContourMesh;
                }

                if (_chartDescriptor.ShowSolidMesh && !_chartDescriptor.ShowWireframe && !_chartDescriptor.ShowContours)
                {
                    return SciChart.Charting3D.RenderableSeries.DrawMeshAs.SolidMesh;
                }

                if (!_chartDescriptor.ShowSolidMesh && _chartDescriptor.ShowWireframe && !_chartDescriptor.ShowContours)
                {
                    return SciChart.Charting3D.RenderableSeries.DrawMeshAs.Wireframe;
                }

                if (!_chartDescriptor.ShowSolidMesh && !_chartDescriptor.ShowWireframe && _chartDescriptor.ShowContours)
                {
                    return SciChart.Charting3D.RenderableSeries.DrawMeshAs.ContourLines;
                }

                return SciChart.Charting3D.RenderableSeries.DrawMeshAs.SolidMeshWithContours;
            }
        }

        /// <summary>
        /// The descriptor stores only a bool. Any AutoRange other than Always is therefore saved as
        /// false and reads back as Never.
        /// </summary>
        public SciChart.Charting.Visuals.Axes.AutoRange AutoScale
        {
            get => _chartDescriptor.AutoScale ? SciChart.Charting.Visuals.Axes.AutoRange.Always : SciChart.Charting.Visuals.Axes.AutoRange.Never;
            set => _chartDescriptor.AutoScale = (SciChart.Charting.Visuals.Axes.AutoRange.Always == value);
        }

        /// <summary>
        /// Built from the float descriptor limits on each read. The setter narrows Min and Max to
        /// float with Convert.ToSingle, so any precision beyond float is lost on a round trip.
        /// </summary>
        public SciChart.Data.Model.IRange YAxisRange
        {
            get
            {
                return SciChart.Data.Model.RangeFactory.NewRange((double)_chartDescriptor.ScaleLow, (double)_chartDescriptor.ScaleHigh);
            }
            set
            {
                _chartDescriptor.ScaleLow = Convert.ToSingle(value.Min);
                _chartDescriptor.ScaleHigh = Convert.ToSingle(value.Max);
            }
        }

        /// <summary>
        /// The setter raises only this property's notification. YAxisRange is refreshed through
        /// DescriptorPropertyChanged when the descriptor reports a ScaleLow change, and YScaleHigh
        /// works the same way.
        /// </summary>
        public float YScaleLow
        {
            get => _chartDescriptor.ScaleLow;
            set
            {
                _chartDescriptor.ScaleLow = value;
                SignalPropertyChanged(nameof(YScaleLow));
            }
        }

        public float YScaleHigh
        {
            get => _chartDescriptor.ScaleHigh;
            set
            {
                _chartDescriptor.ScaleHigh = value;
                SignalPropertyChanged(nameof(YScaleHigh));
            }
        }

        /// <summary>
        /// Read at the moment a marker is appended. Because the colour becomes part of the point's
        /// metadata, DescriptorPropertyChanged rebuilds the marker when this setting changes.
        /// </summary>
        public SerializableColor OperatingPointColor => _chartDescriptor.OperatingPointColor;

        #endregion

        #region Registration

        /// <summary>
        /// Child view models for the vertical index, horizontal index and output arrays. They are
        /// created once in the constructor and registered and unregistered together with this
        /// component.
        /// </summary>
        public ArrayDataViewModel VerticalDataViewModel { get; }

        public ArrayDataViewModel HorizontalDataViewModel { get; }

        public ArrayDataViewModel OutputDataViewModel { get; }
        /// <summary>
        /// The component's own continuous-update flag follows the output array's setting.
        /// </summary>
        public override bool UpdateContinuously => _chartDescriptor.UpdateOutputContinuously;

        public LookupTableHelpButtonViewModel HelpButtonViewModel { get; }

        #endregion

        #region overrides

        /// <summary>
        /// Returns false until GetParameter has loaded the table. After that, the table must have
        /// exactly two indexes and the candidate parameter must have an array data type.
        /// </summary>
        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            if (_lookupTableParameter == null)
            {
                return false;
            }
            return _lookupTableParameter.Descriptor.IndexCount == 2 && parameter.Descriptor.DataTypeDescriptor is IArrayDescriptor;
        }

        /// <summary>
        /// Looks up the table, rebuilds the input array and the polling-group map from scratch, and
        /// returns the horizontal index array as the parameter this component tracks. The groups
        /// are only recorded here; inputs are subscribed and added to groups in
        /// SecurityLevelChanged.
        /// </summary>
        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            _lookupTableParameter = paramDocument.GetTableParameter(ParameterName);

            if (_lookupTableParameter == null)
            {
                return null;
            }

            // New collections on each call discard any earlier inputs. Dictionary.Add throws if
            // two input names resolve to the same parameter object.
            _inputParameters = new IBasicParameter[_lookupTableParameter.InputParameterNames.Length];
            _inputParameterPollingGroups = new Dictionary<IBasicParameter, IParameterPollingGroup>();

            for (int i = 0; i < _lookupTableParameter.InputParameterNames.Length; i++)
            {
                if (_lookupTableParameter.InputParameterNames[i] != null)
                {
                    //Input parameters are the indexes and may be missing data sets if the horizontal or vertical arrays aren't 15 elements.
                    _inputParameters[i] = paramDocument.Parameter(_lookupTableParameter.InputParameterNames[i]);
                    if (_inputParameters[i] != null)
                    {
                        var pollingGroupProv = PollingGroupProvider();
                        // Slot 0 gets the horizontal input priority; every other slot gets the
                        // vertical one.
                        if (i == HorizontalIndex)
                        {
                            _inputParameterPollingGroups.Add(_inputParameters[i], pollingGroupProv.GetParameterPollingGroup(_chartDescriptor.UpdateHorizontalInputParameterPriority));
                        }
                        else
                        {
                            _inputParameterPollingGroups.Add(_inputParameters[i], pollingGroupProv.GetParameterPollingGroup(_chartDescriptor.UpdateVerticalInputParameterPriority));
                        }
                    }
                }
            }
            return _lookupTableParameter.IndexArrays[HorizontalIndex];
        }

        /// <summary>
        /// Undoes the subscriptions and group memberships made in SecurityLevelChanged, using the
        /// remembered groups, then drops the table so the name lambdas return null. Clearing the
        /// caches makes the next valid input recompute the marker.
        /// </summary>
        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
        {
            base.ParametersUnavailable(pollingGroupProvider);

            _cachedHorizInputParamValue = null;
            _cachedVertInputParamValue = null;

            if (_inputParameters != null)
            {
                foreach (var inputParam in _inputParameters)
                {
                    if (inputParam != null)
                    {
                        inputParam.ValueUpdated -= IndexChanged;
                        inputParam.RemoveFromPollingGroup(_inputParameterPollingGroups[inputParam], this);
                    }
                }

                _inputParameterPollingGroups.Clear();
                _inputParameters = null;
                // The marker is cleared only when inputs had been set up; the surface series is
                // not touched here.
                _operatingPointDataSeries.Clear();
            }

            if (_lookupTableParameter != null)
            {
                _lookupTableParameter = null;
            }
        }

        /// <summary>
        /// Removes every input from its polling group first and re-adds them only if all three
        /// arrays are readable. If any array is read-restricted, the marker is cleared and the
        /// inputs stay unsubscribed, so no operating point is shown. Returns right after clearing
        /// the caches when no table is loaded.
        /// </summary>
        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            base.SecurityLevelChanged(pollingGroupProvider);

            _cachedHorizInputParamValue = null;
            _cachedVertInputParamValue = null;

            if (_lookupTableParameter == null)
            {
                return;
            }

            foreach (var inputParam in _inputParameters)
            {
                if (inputParam != null)
                {
                    inputParam.ValueUpdated -= IndexChanged;
                    inputParam.RemoveFromPollingGroup(_inputParameterPollingGroups[inputParam], this);
                }
            }

            if (_lookupTableParameter.IndexArrays[HorizontalIndex].IsReadRestricted ||
                _lookupTableParameter.IndexArrays[VerticalIndex].IsReadRestricted ||
                _lookupTableParameter.OutputArray.IsReadRestricted)
            {
                _operatingPointDataSeries.Clear();
                return;
            }

            //add subscriptions for all of our inputs
            for (int i = 0; i < _inputParameters.Length; i++)
            {
                var inputParam = _inputParameters[i];
                if (inputParam != null)
                {
                    inputParam.ValueUpdated += IndexChanged;
                    if (i == HorizontalIndex)
                    {
                        // The new groups come from the provider passed in, replacing those
                        // recorded in GetParameter. They are stored before AddToPollingGroup, so a
                        // later removal passes the same group.
                        _inputParameterPollingGroups[inputParam] = pollingGroupProvider.GetParameterPollingGroup(_chartDescriptor.UpdateHorizontalInputParameterPriority);
                    }
                    else
                    {
                        _inputParameterPollingGroups[inputParam] = pollingGroupProvider.GetParameterPollingGroup(_chartDescriptor.UpdateVerticalInputParameterPriority);
                    }
                    inputParam.AddToPollingGroup(_inputParameterPollingGroups[inputParam], this);
                }
            }
        }

        /// <summary>
        /// Also registers the three child view models, so their arrays take part in the same
        /// registry as this component's parameter.
        /// </summary>
        public override void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            base.Register(registry, pollingGroupProvider);

            VerticalDataViewModel.Register(registry, pollingGroupProvider);
            HorizontalDataViewModel.Register(registry, pollingGroupProvider);
            OutputDataViewModel.Register(registry, pollingGroupProvider);
        }

        public override void Unregister(ParameterDocumentUserRegistry registry)
        {
            base.Unregister(registry);

            VerticalDataViewModel.Unregister(registry);
            HorizontalDataViewModel.Unregister(registry);
            OutputDataViewModel.Unregister(registry);
        }

        /// <summary>
        /// Nothing to do on assignment; the surface comes from the child array view models'
        /// ValueUpdated events.
        /// </summary>
        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
        }

        protected override void ParameterUnassigned()
        {
        }

        /// <summary>
        /// Runs on an update from any of the three arrays. If one array is still unvalued, an
        /// existing series is dropped and bindings are notified, so a stale surface does not
        /// remain. Otherwise the steps and outputs are converted to doubles and a new series is
        /// built and published.
        /// </summary>
        private void ArrayDataViewModel_ValueUpdated()
        {
            if (!VerticalDataViewModel.IsValued || !HorizontalDataViewModel.IsValued || !OutputDataViewModel.IsValued)
            {
                if (_dataSeries != null)
                {
                    _dataSeries = null;
                    SignalPropertyChanged(nameof(DataSeries));
                }
                return;
            }

            _verticalSteps = VerticalDataViewModel.ArrayValues.Select(value => value.AsDouble()).ToArray();
            _horizontalSteps = HorizontalDataViewModel.ArrayValues.Select(value => value.AsDouble()).ToArray();
            // The series is sized with the vertical count first and the horizontal count second.
            // The lambdas map a grid index to its actual step value, so uneven steps are spaced
            // correctly. Example: vertical steps 0, 10 and 50 place the third row at 50, not at 2.
            _dataSeries = new SciChart.Charting3D.Model.NonUniformGridDataSeries3D<double>(_vertArrayDataDescriptor.ArraySize, _horzArrayDataDescriptor.ArraySize, vertIndex => _verticalSteps[vertIndex], horzIndex => _horizontalSteps[horzIndex]);
            var outputArray = OutputDataViewModel.ArrayValues.Select(value => value.AsDouble()).ToArray();
            // The series indexer takes the horizontal index first, while GetValueAt takes the
            // vertical index as row and the horizontal index as column.
            for (int horzIndex = 0; horzIndex < HorizontalDataViewModel.ArrayValues.Length; horzIndex++)
            {
                for (int vertIndex = 0; vertIndex < VerticalDataViewModel.ArrayValues.Length; vertIndex++)
                {
                    _dataSeries[horzIndex, vertIndex] = GetValueAt(vertIndex, horzIndex, outputArray);
                }
            }

            SignalPropertyChanged(nameof(DataSeries));

            // After a rebuild the marker is recomputed from the current inputs, because a change
            // to the table can move its height even when the inputs are unchanged.
            if (CanDisplayOperatingPoint())
            {
                UpdateOperatingPoint();
            }
        }
        /// <summary>
        /// The output is laid out row by row, with one row per vertical step and the horizontal
        /// descriptor's ArraySize entries per row. Example: with 4 horizontal steps, row 2 and
        /// column 3 give index 2*4+3 = 11.
        /// </summary>
        public double GetValueAt(int row, int column, double[] outputArray) //could be moved into graph data object, but is only used by the lookuptable viewmodel now
        {
            uint outputIndex = (uint)(row * _horzArrayDataDescriptor.ArraySize + column);
            return outputArray[outputIndex];
        }

        /// <summary>
        /// The argument is not used. Both inputs are compared with the values cached by the last
        /// calculation, and the marker is recomputed only when either one differs or nothing has
        /// been cached yet.
        /// </summary>
        private void IndexChanged(IUpdateValue parameter)
        {
            if (!CanDisplayOperatingPoint())
            {
                return;
            }

            //exit early if value hasn't changed
            if (_cachedHorizInputParamValue != null &&
                _cachedVertInputParamValue != null &&
                _inputParameters[HorizontalIndex].TextValue.Equals(_cachedHorizInputParamValue) &&
                _inputParameters[VerticalIndex].TextValue.Equals(_cachedVertInputParamValue))
            {
                return;
            }

            UpdateOperatingPoint();
        }

        /// <summary>
        /// True only when the series exists, all three arrays are valued, and every input slot
        /// holds a valued parameter. A table lacking one input name leaves a null slot, so no
        /// marker is shown for it.
        /// </summary>
        private bool CanDisplayOperatingPoint()
        {
            //check that data series is created
            if (_dataSeries == null ||
                VerticalDataViewModel == null ||
                !VerticalDataViewModel.IsValued ||
                HorizontalDataViewModel == null ||
                !HorizontalDataViewModel.IsValued ||
                OutputDataViewModel == null ||
                !OutputDataViewModel.IsValued)
            {
                return false;
            }
            //check that indexs data is valid
            if (_inputParameters == null ||
                _inputParameters.Any(inputParam => inputParam == null || (inputParam.IsValued == false)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the marker, caches the inputs and then finds the index steps that bracket them.
        /// The cache is written before the range check, so an out-of-range input is not retried
        /// until it changes, and the cleared series leaves no marker meanwhile.
        /// </summary>
        private void UpdateOperatingPoint()
        {
            _operatingPointDataSeries.Clear();

            //cache the inputs that caused the operating point get calculated.
            _cachedHorizInputParamValue = _inputParameters[HorizontalIndex].TextValue;
            _cachedVertInputParamValue = _inputParameters[VerticalIndex].TextValue;

            //Perform 2d interpolation on current value
            //http://en.wikipedia.org/wiki/Bilinear_interpolation
            //find bounds of index values this point falls
            int horzUpperIndex = _lookupTableParameter.IndexArrays[HorizontalIndex].AscendingLookup(_inputParameters[HorizontalIndex].TextValue, true);
            int vertUpperIndex = _lookupTableParameter.IndexArrays[VerticalIndex].AscendingLookup(_inputParameters[VerticalIndex].TextValue, true);

            //if within bounds
            if (horzUpperIndex <= 0 || horzUpperIndex > _lookupTableParameter.IndexArrays[HorizontalIndex].Size - 1
                || vertUpperIndex <= 0 || vertUpperIndex > _lookupTableParameter.IndexArrays[VerticalIndex].Size - 1)
            {
                // Only an upper index from 1 to Size-1 leaves a lower neighbour at upper-1 inside
                // the array. Example with 5 steps: 0 and 5 are rejected, while 4 interpolates
                // between steps 3 and 4.
                return;
            }

            //calculate interp output
            double xPos = _inputParameters[HorizontalIndex].TextValue.AsDouble();
            double yPos = _inputParameters[VerticalIndex].TextValue.AsDouble();
            // x is the horizontal input and y the vertical input, both in the index arrays' own
            // units, and they are bracketed by the indexes found above.
            var zPos = Interpolate(_dataSeries.To2DArray(), horzUpperIndex, vertUpperIndex, xPos, yPos);
            // Append takes x, y, z. The vertical input goes to x, the interpolated output to y
            // (height), and the horizontal input to z. The marker size is 6.
            _operatingPointDataSeries.Append(yPos, zPos, xPos, new SciChart.Charting3D.Model.PointMetadata3D(System.Windows.Media.Color.FromArgb(OperatingPointColor.A, OperatingPointColor.R, OperatingPointColor.G, OperatingPointColor.B), 6f));
        }

        /// <summary>
        /// Blends the four corners around (x, y): first along the horizontal index on the lower and
        /// the upper vertical row, then between those two results along the vertical index. The
        /// step bounds come from the table's index arrays, not from values. Example: steps 10..20
        /// and 0..4, x=15 and y=1, lower-row corners 100 and 200, upper-row corners 300 and 500:
        /// xRatio 0.5, yRatio 0.25, rows 150 and 400, result 150+250*0.25 = 212.5.
        /// </summary>
        public double Interpolate(double[,] values, int horzUpperIndex, int vertUpperIndex, double x, double y)
        {
            int horzLowerIndex = horzUpperIndex - 1;
            int vertLowerIndex = vertUpperIndex - 1;

            var xLow = _lookupTableParameter.IndexArrays[HorizontalIndex].TextValue.Elements[horzLowerIndex].AsDouble();
            var xHigh = _lookupTableParameter.IndexArrays[HorizontalIndex].TextValue.Elements[horzUpperIndex].AsDouble();
            // Each ratio is 0 at the lower step and 1 at the upper step, so the result equals a
            // corner value when an input sits exactly on a step.
            double xRatio = (x - xLow) / (xHigh - xLow);
            var yLow = _lookupTableParameter.IndexArrays[VerticalIndex].TextValue.Elements[vertLowerIndex].AsDouble();
            var yHigh = _lookupTableParameter.IndexArrays[VerticalIndex].TextValue.Elements[vertUpperIndex].AsDouble();
            double yRatio = (y - yLow) / (yHigh - yLow);

            double upperRow = values[vertLowerIndex, horzLowerIndex] + ((values[vertLowerIndex, horzUpperIndex] - values[vertLowerIndex, horzLowerIndex]) * xRatio);
            double lowerRow = values[vertUpperIndex, horzLowerIndex] + ((values[vertUpperIndex, horzUpperIndex] - values[vertUpperIndex, horzLowerIndex]) * xRatio);
            return upperRow + ((lowerRow - upperRow) * yRatio);
        }

        /// <summary>
        /// Base handling runs first. Label, unit, format, scale, highlight and mesh changes become
        /// notifications for the properties derived from them. Continuous-update and priority flags
        /// are passed to the matching array descriptor, and input priorities move that input to
        /// another polling group.
        /// </summary>
        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            if (e.PropertyName == nameof(_chartDescriptor.VerticalIndexLabel) ||
                e.PropertyName == nameof(_chartDescriptor.VerticalIndexUnits))
            {
                SignalPropertyChanged(nameof(XAxisTitle));
            }
            if (e.PropertyName == nameof(_chartDescriptor.HorizontalIndexLabel) ||
                e.PropertyName == nameof(_chartDescriptor.HorizontalIndexUnits))
            {
                SignalPropertyChanged(nameof(ZAxisTitle));
            }
            if (e.PropertyName == nameof(_chartDescriptor.OutputLabel) ||
                e.PropertyName == nameof(_chartDescriptor.OutputUnits))
            {
                SignalPropertyChanged(nameof(YAxisTitle));
            }

            // The array descriptors read these settings through their lambdas, so they only need
            // to be told that a value changed.
            if (e.PropertyName == nameof(_chartDescriptor.UpdateVerticalIndexContinuously))
            {
                _vertArrayDataDescriptor.UpdateContinuouslyChanged();
            }
            if (e.PropertyName == nameof(_chartDescriptor.UpdateHorizontalIndexContinuously))
            {
                _horzArrayDataDescriptor.UpdateContinuouslyChanged();
            }
            if (e.PropertyName == nameof(_chartDescriptor.UpdateOutputContinuously))
            {
                _outputArrayDataDescriptor.UpdateContinuouslyChanged();
            }

            if (e.PropertyName == nameof(_chartDescriptor.UpdateVerticalIndexPriority))
            {
                _vertArrayDataDescriptor.UpdatePriorityChanged();
            }
            if (e.PropertyName == nameof(_chartDescriptor.UpdateHorizontalIndexPriority))
            {
                _horzArrayDataDescriptor.UpdatePriorityChanged();
            }
            if (e.PropertyName == nameof(_chartDescriptor.UpdateOutputPriority))
            {
                _outputArrayDataDescriptor.UpdatePriorityChanged();
            }

            if (e.PropertyName == nameof(_chartDescriptor.VerticalIndexNumberFormat))
            {
                SignalPropertyChanged(nameof(XAxisNumberFormat));
            }
            if (e.PropertyName == nameof(_chartDescriptor.HorizontalIndexNumberFormat))
            {
                SignalPropertyChanged(nameof(ZAxisNumberFormat));
            }
            if (e.PropertyName == nameof(_chartDescriptor.OutputNumberFormat))
            {
                SignalPropertyChanged(nameof(YAxisNumberFormat));
            }

            if (e.PropertyName == nameof(_chartDescriptor.UpdateVerticalInputParameterPriority))
            {
                UpdateVerticalInputParameterPollingGroup();
            }
            if (e.PropertyName == nameof(_chartDescriptor.UpdateHorizontalInputParameterPriority))
            {
                UpdateHorizontalInputParameterPollingGroup();
            }

            // Each limit affects both its own property and the combined YAxisRange.
            if (e.PropertyName == nameof(_chartDescriptor.ScaleLow))
            {
                SignalPropertyChanged(nameof(YScaleLow));
                SignalPropertyChanged(nameof(YAxisRange));
            }
            if (e.PropertyName == nameof(_chartDescriptor.ScaleHigh))
            {
                SignalPropertyChanged(nameof(YScaleHigh));
                SignalPropertyChanged(nameof(YAxisRange));
            }

            if (e.PropertyName == nameof(_chartDescriptor.HighlightedProperty))
            {
                SignalPropertyChanged(nameof(HighlightedXTitleText));
                SignalPropertyChanged(nameof(HighlightedYTitleText));
                SignalPropertyChanged(nameof(HighlightedZTitleText));
            }

            if (e.PropertyName == nameof(_chartDescriptor.ShowSolidMesh) ||
                e.PropertyName == nameof(_chartDescriptor.ShowWireframe) ||
                e.PropertyName == nameof(_chartDescriptor.ShowContours))
            {
                SignalPropertyChanged(nameof(MeshDrawingOption));
            }

            // The colour is fixed when the point is appended, so the marker is rebuilt to show the
            // new colour.
            if (e.PropertyName == nameof(_chartDescriptor.OperatingPointColor))
            {
                if (CanDisplayOperatingPoint())
                {
                    UpdateOperatingPoint();
                }
            }
        }

        /// <summary>
        /// Moves the vertical input to the group for its new priority. It leaves the remembered
        /// group, the map is updated, and it rejoins only if the vertical index and output arrays
        /// are readable. It returns early before the table is loaded or when the slot is empty.
        /// </summary>
        protected void UpdateVerticalInputParameterPollingGroup()
        {
            if (_lookupTableParameter == null || _inputParameters[VerticalIndex] == null)
            {
                return;
            }
            _inputParameters[VerticalIndex].ValueUpdated -= IndexChanged;
            _inputParameters[VerticalIndex].RemoveFromPollingGroup(_inputParameterPollingGroups[_inputParameters[VerticalIndex]], this);

            //update new polling group for input parameter
            var pollingGroupProvider = PollingGroupProvider();
            _inputParameterPollingGroups[_inputParameters[VerticalIndex]] = pollingGroupProvider.GetParameterPollingGroup(_chartDescriptor.UpdateVerticalInputParameterPriority);

            if (!_lookupTableParameter.IndexArrays[VerticalIndex].IsReadRestricted &&
                !_lookupTableParameter.OutputArray.IsReadRestricted)
            {
                //add back into poll group
                _inputParameters[VerticalIndex].ValueUpdated += IndexChanged;
                _inputParameters[VerticalIndex].AddToPollingGroup(_inputParameterPollingGroups[_inputParameters[VerticalIndex]], this);
            }
        }

        /// <summary>
        /// Same steps as the vertical version, applied to slot 0 and the horizontal index array.
        /// </summary>
        protected void UpdateHorizontalInputParameterPollingGroup()
        {
            if (_lookupTableParameter == null || _inputParameters[HorizontalIndex] == null)
            {
                return;
            }
            _inputParameters[HorizontalIndex].ValueUpdated -= IndexChanged;
            _inputParameters[HorizontalIndex].RemoveFromPollingGroup(_inputParameterPollingGroups[_inputParameters[HorizontalIndex]], this);

            //update new polling group for input parameter
            var pollingGroupProvider = PollingGroupProvider();
            _inputParameterPollingGroups[_inputParameters[HorizontalIndex]] = pollingGroupProvider.GetParameterPollingGroup(_chartDescriptor.UpdateHorizontalInputParameterPriority);

            if (!_lookupTableParameter.IndexArrays[HorizontalIndex].IsReadRestricted &&
                !_lookupTableParameter.OutputArray.IsReadRestricted)
            {
                //add back into poll group
                _inputParameters[HorizontalIndex].ValueUpdated += IndexChanged;
                _inputParameters[HorizontalIndex].AddToPollingGroup(_inputParameterPollingGroups[_inputParameters[HorizontalIndex]], this);
            }
        }

        #endregion
    }
}
