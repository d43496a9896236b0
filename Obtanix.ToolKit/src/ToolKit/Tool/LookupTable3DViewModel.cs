/*
 * Shows a lookup table with two index axes as three linked grids: a one-row horizontal index grid,
 * a one-column vertical index grid and a rows-by-columns output grid. It also highlights the cells
 * that bracket the live values of the table's two input parameters. GetParameter loads the table,
 * resolves the input parameters and picks a polling group for each one. ParameterIsCompatible then
 * checks the axis sizes against the descriptor. Changes to the arrays or inputs reach ArrayChanged
 * or InputChanged, which run CanShowOperatingPoint, UpdateOperatingPoint and HighlightCells in
 * that order. ParametersUnavailable and SecurityLevelChanged clear the highlights and detach or
 * reattach the event handlers. The SwapIndices setting decides which index array feeds which axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.ToolKit;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model for one lookup-table component; the base class holds the output array as its
    /// single parameter, and this class adds the two index grids and the tracking of the input
    /// parameters.
    /// </summary>
    public class LookupTable3DViewModel : SingleParameterComponentViewModel
    {
        /// <summary>
        /// Supplies sizes, labels, number formats, priorities and SwapIndices; its property changes
        /// are routed through DescriptorPropertyChanged.
        /// </summary>
        private readonly LookupTable3DDescriptor _descriptor;
        private readonly AbstractClipboard _clipboard;
        private readonly IUserInteraction _userInteraction;
        private readonly bool _readOnly;

        /// <summary>
        /// Each grid descriptor is paired with the grid view model built from it; both pairs are
        /// replaced together in BuildArrayGrids.
        /// </summary>
        private ArrayGridDescriptor _horizontalIndexArrayGridDescriptor;
        private ArrayGridViewModel _horizontalIndexArrayGridViewModel;

        private ArrayGridDescriptor _verticalIndexArrayGridDescriptor;
        private ArrayGridViewModel _verticalIndexArrayGridViewModel;

        private ArrayGridDescriptor _outputArrayGridDescriptor;
        private ArrayGridViewModel _outputArrayGridViewModel;

        /// <summary>
        /// Set by GetParameter and reset to null when the table is incompatible or unavailable;
        /// most handlers treat null as "nothing to show".
        /// </summary>
        private LookupTableParameter _lookupTableParameter;
        /// <summary>
        /// Input text values as they were at the last highlight; InputChanged compares against them
        /// to skip redundant work, and setting them to null forces the next update through.
        /// </summary>
        private TextValue _cachedHorizInputParamValue;
        private TextValue _cachedVertInputParamValue;
        /// <summary>
        /// Same positions as InputParameterNames; a slot stays null when its name is null or does
        /// not resolve, and position HorizontalIndex is the horizontal input.
        /// </summary>
        private IBasicParameter[] _inputParameters;
        /// <summary>
        /// Keyed by parameter instance so each input can later leave the exact group it joined;
        /// Dictionary.Add throws if the same instance is added twice.
        /// </summary>
        private Dictionary<IBasicParameter, IParameterPollingGroup> _inputParameterPollingGroups;

        public LookupTable3DViewModel(LookupTable3DDescriptor descriptor, AbstractClipboard clipboard, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, 
            IUserInteraction userInteraction,  IServiceProvider serviceProvider, bool readOnly = false)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            // These fields must be set before BuildArrayGrids runs, because it reads all of them.
            _descriptor = descriptor;
            _clipboard = clipboard;
            _userInteraction = userInteraction;
            _readOnly = readOnly;

            Initialize();

            // Grids are built once here and again only when SwapIndices changes.
            BuildArrayGrids();
        }

        /// <summary>
        /// Disposes the grids after the base and nulls them, so CanShowOperatingPoint reports false
        /// afterwards and ClearHighlightedCells does nothing.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _horizontalIndexArrayGridViewModel?.Dispose();
            _horizontalIndexArrayGridViewModel = null;

            _verticalIndexArrayGridViewModel?.Dispose();
            _verticalIndexArrayGridViewModel = null;

            _outputArrayGridViewModel?.Dispose();
            _outputArrayGridViewModel = null;
        }

        /// <summary>
        /// Builds the three grids; the descriptors take lambdas, so names, formats and priorities
        /// are read when they are needed and pick up later changes to the table or descriptor. With
        /// Rows 4 and Columns 5, the horizontal grid is 1×5, the vertical grid 4×1 and the output
        /// grid 4×5 with 20 cells. Only the output grid receives the SwapIndices flag.
        /// </summary>
        private void BuildArrayGrids()
        {
            // The null-conditional chain yields a null name while no table is loaded;
            // HorizontalIndex picks which IndexArrays entry this grid names.
            _horizontalIndexArrayGridDescriptor = new ArrayGridDescriptor(() => _lookupTableParameter?.IndexArrays?[HorizontalIndex].Name, () => _descriptor.HorizontalIndexNumberFormat, () => _descriptor.UpdateHorizontalIndexContinuously, () => _descriptor.UpdateHorizontalIndexPriority, () => DeviceName, () => _descriptor.HorizontalIndexHelpInformation, _descriptor.Columns);
            _horizontalIndexArrayGridViewModel = new ArrayGridViewModel(_horizontalIndexArrayGridDescriptor, LookupTable3DDescriptor.DefaultRowHeight, _descriptor.HighlightColor, _clipboard, Registry, PollingGroupProvider, 1, _descriptor.Columns, _userInteraction, ServiceProvider, _readOnly, false);

            _verticalIndexArrayGridDescriptor = new ArrayGridDescriptor(() => _lookupTableParameter?.IndexArrays?[VerticalIndex].Name, () => _descriptor.VerticalIndexNumberFormat, () => _descriptor.UpdateVerticalIndexContinuously, () => _descriptor.UpdateVerticalIndexPriority, () => DeviceName, () => _descriptor.VerticalIndexHelpInformation, _descriptor.Rows);
            _verticalIndexArrayGridViewModel = new ArrayGridViewModel(_verticalIndexArrayGridDescriptor, LookupTable3DDescriptor.DefaultRowHeight, _descriptor.HighlightColor, _clipboard, Registry, PollingGroupProvider, _descriptor.Rows, 1, _userInteraction, ServiceProvider, _readOnly, false);

            _outputArrayGridDescriptor = new ArrayGridDescriptor(() => _lookupTableParameter?.OutputArray.Name, () => _descriptor.OutputNumberFormat, () => _descriptor.UpdateOutputContinuously, () => _descriptor.UpdateOutputPriority, () => DeviceName, () => _descriptor.OutputHelpInformation, _descriptor.Rows*_descriptor.Columns);
            _outputArrayGridViewModel = new ArrayGridViewModel(_outputArrayGridDescriptor, LookupTable3DDescriptor.DefaultRowHeight, _descriptor.HighlightColor, _clipboard, Registry, PollingGroupProvider, _descriptor.Rows, _descriptor.Columns, _userInteraction, ServiceProvider, _readOnly, _descriptor.SwapIndices);
        }

        /// <summary>
        /// Combines label and units, e.g. label "Speed" with units "rpm" gives "Speed (rpm)"; the
        /// highlighted-text properties search this string.
        /// </summary>
        public string HorizontalIndexIdentifier => _descriptor.HorizontalIndexLabel + " (" + _descriptor.HorizontalIndexUnits + ")";

        public string VerticalIndexIdentifier => _descriptor.VerticalIndexLabel + " (" + _descriptor.VerticalIndexUnits + ")";

        public string OutputIdentifier => _descriptor.OutputLabel + " (" + _descriptor.OutputUnits + ")";

        public ArrayGridViewModel HorizontalIndexArrayGridViewModel => _horizontalIndexArrayGridViewModel;

        public ArrayGridViewModel VerticalIndexArrayGridViewModel => _verticalIndexArrayGridViewModel;

        public ArrayGridViewModel OutputArrayGridViewModel => _outputArrayGridViewModel;

        /// <summary>
        /// Zero while the output grid does not exist.
        /// </summary>
        public int OutputColumnCount => OutputArrayGridViewModel == null ? 0 : OutputArrayGridViewModel.ColumnCount;

        /// <summary>
        /// Row height times row count plus 4; with a row height of 20 and 4 rows this gives 84, and
        /// 0 when there is no vertical grid.
        /// </summary>
        public int VerticalIndexLabelHeight => _verticalIndexArrayGridViewModel == null ? 0 : LookupTable3DDescriptor.DefaultRowHeight * _verticalIndexArrayGridViewModel.RowCount + 4;

        /// <summary>
        /// Fixed layout spacings exposed for binding; none depends on the descriptor.
        /// </summary>
        public int MarginLeft => 2;

        public int MarginRight => 4;

        public int VertIndexArrayLeftMargin => 2;

        public int VertIndexArrayRightMargin => 8;

        public int HorzIndexLabelBottomMargin => 4;

        public int ArrayBottomMargin => 3;

        public int LabelHeight => LookupTable3DDescriptor.DefaultLabelHeight;

        /// <summary>
        /// The component's continuous-update setting follows the output array's setting.
        /// </summary>
        public override bool UpdateContinuously => _descriptor.UpdateOutputContinuously;

        /// <summary>
        /// Position of the horizontal axis in IndexArrays and _inputParameters: 1 normally and 0
        /// when SwapIndices is set, so by default IndexArrays[0] runs down the rows.
        /// </summary>
        private int HorizontalIndex => _descriptor.SwapIndices ? 0 : 1;

        private int VerticalIndex => _descriptor.SwapIndices ? 1 : 0;

        /// <summary>
        /// Returns the regex matches within HorizontalIndexIdentifier only when the highlighted
        /// property is this axis's label or units; otherwise, and with no highlighted property, it
        /// returns null.
        /// </summary>
        public MatchCollection HighlightedHorizontalIndexIdentifierText
        {
            get
            {
                if (_descriptor.HighlightedProperty != null)
                {
                    if (_descriptor.HighlightedProperty.PropertyName == "HorizontalIndexLabel" || _descriptor.HighlightedProperty.PropertyName == "HorizontalIndexUnits")
                    {
                        return _descriptor.HighlightedProperty.Regex.Matches(HorizontalIndexIdentifier);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same rule as the horizontal version, applied to the vertical label and units.
        /// </summary>
        public MatchCollection HighlightedVerticalIndexIdentifierText
        {
            get
            {
                if (_descriptor.HighlightedProperty != null)
                {
                    if (_descriptor.HighlightedProperty.PropertyName == "VerticalIndexLabel" || _descriptor.HighlightedProperty.PropertyName == "VerticalIndexUnits")
                    {
                        return _descriptor.HighlightedProperty.Regex.Matches(VerticalIndexIdentifier);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same rule again for the output label and units.
        /// </summary>
        public MatchCollection HighlightedOutputIdentifierText
        {
            get
            {
                if (_descriptor.HighlightedProperty != null)
                {
                    if (_descriptor.HighlightedProperty.PropertyName == "OutputLabel" || _descriptor.HighlightedProperty.PropertyName == "OutputUnits")
                    {
                        return _descriptor.HighlightedProperty.Regex.Matches(OutputIdentifier);
                    }
                }

                return null;
            }
        }
        
        /// <summary>
        /// The getter reads only the horizontal grid, while the setter pushes the value to all
        /// three; all grids must exist.
        /// </summary>
        public bool IsMetroStyle
        {
            get => _horizontalIndexArrayGridViewModel.IsMetroStyle;
            set
            {
                _horizontalIndexArrayGridViewModel.IsMetroStyle = value;
                _verticalIndexArrayGridViewModel.IsMetroStyle = value;
                _outputArrayGridViewModel.IsMetroStyle = value;

                SignalPropertyChanged(nameof(IsMetroStyle));
            }
        }

        /// <summary>
        /// Ignores the argument and checks the table cached by GetParameter. It needs exactly two
        /// index arrays, with the horizontal one sized to Columns and the vertical one to Rows.
        /// With Rows 4 and Columns 5, IndexArrays[1] must have 5 entries and [0] 4, or the reverse
        /// when SwapIndices is set.
        /// </summary>
        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            var table = _lookupTableParameter != null && _lookupTableParameter.IndexArrays.Length == 2 && _lookupTableParameter.IndexArrays[HorizontalIndex].Size == _descriptor.Columns && _lookupTableParameter.IndexArrays[VerticalIndex].Size == _descriptor.Rows;

            // Dropping an incompatible table makes the later handlers treat it as absent.
            if (!table)
            {
                _lookupTableParameter = null;
            }

            return table;
        }

        /// <summary>
        /// Looks up the table by name, rebuilds the input list and polling groups from scratch, and
        /// returns the output array as the component's parameter; it returns null when no table of
        /// that name exists.
        /// </summary>
        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            _lookupTableParameter = paramDocument.GetTableParameter(ParameterName);

            if (_lookupTableParameter == null)
            {
                return null;
            }

            _inputParameters = new IBasicParameter[_lookupTableParameter.InputParameterNames.Length];

            _inputParameterPollingGroups = new Dictionary<IBasicParameter, IParameterPollingGroup>();

            // Any position other than HorizontalIndex takes the vertical input priority.
            for (var i = 0; i < _lookupTableParameter.InputParameterNames.Length; i++)
            {
                if (_lookupTableParameter.InputParameterNames[i] != null)
                {
                    _inputParameters[i] = paramDocument.Parameter(_lookupTableParameter.InputParameterNames[i]);

                    if (_inputParameters[i] != null)
                    {
                        // The delegate is called for each input to get the current provider.
                        var pollingGroupProvider = PollingGroupProvider();

                        if (i == HorizontalIndex)
                        {
                            _inputParameterPollingGroups.Add(_inputParameters[i], pollingGroupProvider.GetParameterPollingGroup(_descriptor.UpdateHorizontalInputParameterPriority));
                        }
                        else
                        {
                            _inputParameterPollingGroups.Add(_inputParameters[i], pollingGroupProvider.GetParameterPollingGroup(_descriptor.UpdateVerticalInputParameterPriority));
                        }
                    }
                }
            }

            return _lookupTableParameter.OutputArray;
        }

        /// <summary>
        /// Undoes what GetParameter and SecurityLevelChanged set up; the null checks cover the case
        /// where no table was ever loaded. Each input leaves its polling group before the
        /// dictionary is cleared, because the group is looked up there.
        /// </summary>
        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
        {
            base.ParametersUnavailable(pollingGroupProvider);

            // Clearing the caches makes the next input event highlight again instead of matching
            // stale values.
            _cachedHorizInputParamValue = null;
            _cachedVertInputParamValue = null;

            ClearHighlightedCells();

            if (_inputParameters != null)
            {
                foreach (var param in _inputParameters)
                {
                    if (param != null)
                    {
                        param.ValueUpdated -= InputChanged;
                        param.RemoveFromPollingGroup(_inputParameterPollingGroups[param], this);
                    }
                }

                _inputParameterPollingGroups.Clear();

                _inputParameters = null;
            }

            if (_lookupTableParameter != null)
            {
                foreach (var arrayParameter in _lookupTableParameter.IndexArrays)
                {
                    if (arrayParameter != null)
                    {
                        arrayParameter.ValueUpdated -= ArrayChanged;
                    }
                }

                if (_lookupTableParameter.OutputArray != null)
                {
                    _lookupTableParameter.OutputArray.ValueUpdated -= ArrayChanged;
                }
        
                _lookupTableParameter = null;
            }
        }

        /// <summary>
        /// Rebuilds the subscriptions for a new security level. Every handler is detached first, so
        /// reattaching cannot add a second copy. The handlers return only when all three arrays are
        /// readable; otherwise the highlights stay cleared.
        /// </summary>
        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            base.SecurityLevelChanged(pollingGroupProvider);

            _cachedHorizInputParamValue = null;
            _cachedVertInputParamValue = null;

            ClearHighlightedCells();

            if (_lookupTableParameter == null)
            {
                return;
            }

            _lookupTableParameter.IndexArrays[VerticalIndex].ValueUpdated -= ArrayChanged;
            _lookupTableParameter.IndexArrays[HorizontalIndex].ValueUpdated -= ArrayChanged;
            _lookupTableParameter.OutputArray.ValueUpdated -= ArrayChanged;

            // Uses the polling groups stored at subscription time, before new ones replace them.
            foreach (var param in _inputParameters)
            {
                if (param != null)
                {
                    param.ValueUpdated -= InputChanged;
                    param.RemoveFromPollingGroup(_inputParameterPollingGroups[param], this);
                }
            }

            if (!_lookupTableParameter.IndexArrays[VerticalIndex].IsReadRestricted && !_lookupTableParameter.IndexArrays[HorizontalIndex].IsReadRestricted && !_lookupTableParameter.OutputArray.IsReadRestricted)
            {
                _lookupTableParameter.IndexArrays[VerticalIndex].ValueUpdated += ArrayChanged;
                _lookupTableParameter.IndexArrays[HorizontalIndex].ValueUpdated += ArrayChanged;
                _lookupTableParameter.OutputArray.ValueUpdated += ArrayChanged;

                for (var i = 0; i < _inputParameters.Length; i++)
                {
                    if (_inputParameters[i] != null)
                    {
                        _inputParameters[i].ValueUpdated += InputChanged;

                        if (i == HorizontalIndex)
                        {
                            // New groups come from the provider passed in here, not from the
                            // PollingGroupProvider delegate.
                            _inputParameterPollingGroups[_inputParameters[i]] = pollingGroupProvider.GetParameterPollingGroup(_descriptor.UpdateHorizontalInputParameterPriority);
                        }
                        else
                        {
                            _inputParameterPollingGroups[_inputParameters[i]] = pollingGroupProvider.GetParameterPollingGroup(_descriptor.UpdateVerticalInputParameterPriority);
                        }

                        _inputParameters[i].AddToPollingGroup(_inputParameterPollingGroups[_inputParameters[i]], this);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches ValueUpdated first so repeated calls do not double the handler. A
        /// read-restricted parameter gets only the restricted state and no subscription. Write
        /// restriction is flagged only when the component is not read-only.
        /// </summary>
        protected override void SetupParameterPolling()
        {
            if (Parameter == null)
            {
                return;
            }

            Parameter.ValueUpdated -= ValueUpdated;

            if (Parameter.IsReadRestricted)
            {
                SetReadRestrictedState();
                return;
            }

            Parameter.ValueUpdated += ValueUpdated;
            Parameter.UpdateValue();

            if (!ReadOnly && Parameter.IsWriteRestricted)
            {
                SetWriteRestrictedState();
            }
        }

        /// <summary>
        /// Routes each descriptor property to the part it affects: identifier notifications, the
        /// grids' highlight colour, the grid descriptors' refresh calls, input polling groups, or a
        /// full rebuild of the grids.
        /// </summary>
        protected override void DescriptorPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            if (e.PropertyName == "VerticalIndexLabel" || e.PropertyName == "VerticalIndexUnits")
            {
                SignalPropertyChanged(nameof(VerticalIndexIdentifier));
            }

            if (e.PropertyName == "HorizontalIndexLabel" || e.PropertyName == "HorizontalIndexUnits")
            {
                SignalPropertyChanged(nameof(HorizontalIndexIdentifier));
            }

            if (e.PropertyName == "OutputLabel" || e.PropertyName == "OutputUnits")
            {
                SignalPropertyChanged(nameof(OutputIdentifier));
            }

            if (e.PropertyName == "HighlightColor")
            {
                // This overwrites any colour set by HighlightDifferences.
                _horizontalIndexArrayGridViewModel.HighlightColor = _descriptor.HighlightColor;
                _verticalIndexArrayGridViewModel.HighlightColor = _descriptor.HighlightColor;
                _outputArrayGridViewModel.HighlightColor = _descriptor.HighlightColor;
            }

            if (e.PropertyName == "UpdateVerticalIndexContinuously")
            {
                // The grid descriptor re-reads the value through the lambda it was given in
                // BuildArrayGrids.
                _verticalIndexArrayGridDescriptor.UpdateContinuouslyChanged();
            }

            if (e.PropertyName == "UpdateHorizontalIndexContinuously")
            {
                _horizontalIndexArrayGridDescriptor.UpdateContinuouslyChanged();
            }

            if (e.PropertyName == "UpdateOutputContinuously")
            {
                _outputArrayGridDescriptor.UpdateContinuouslyChanged();
            }

            if (e.PropertyName == "UpdateVerticalIndexPriority")
            {
                _verticalIndexArrayGridDescriptor.UpdatePriorityChanged();
            }

            if (e.PropertyName == "UpdateHorizontalIndexPriority")
            {
                _horizontalIndexArrayGridDescriptor.UpdatePriorityChanged();
            }

            if (e.PropertyName == "UpdateOutputPriority")
            {
                _outputArrayGridDescriptor.UpdatePriorityChanged();
            }

            if (e.PropertyName == "VerticalIndexNumberFormat")
            {
                _verticalIndexArrayGridDescriptor.NumberFormatChanged();
            }

            if (e.PropertyName == "HorizontalIndexNumberFormat")
            {
                _horizontalIndexArrayGridDescriptor.NumberFormatChanged();
            }

            if (e.PropertyName == "OutputNumberFormat")
            {
                _outputArrayGridDescriptor.NumberFormatChanged();
            }

            if (e.PropertyName == "UpdateVerticalInputParameterPriority")
            {
                UpdateVerticalInputParameterPollingGroup();
            }

            if (e.PropertyName == "UpdateHorizontalInputParameterPriority")
            {
                UpdateHorizontalInputParameterPollingGroup();
            }

            // Swapping flips HorizontalIndex and VerticalIndex, and the output grid takes the flag
            // only when it is built, so all grids are disposed and rebuilt. Then bindings are
            // notified, the operating point is redrawn in the new layout, and each new grid
            // signals its status.
            if (e.PropertyName == "SwapIndices")
            {
                _horizontalIndexArrayGridViewModel?.Dispose();
                _verticalIndexArrayGridViewModel?.Dispose();
                _outputArrayGridViewModel?.Dispose();

                BuildArrayGrids();

                SignalPropertyChanged(nameof(OutputColumnCount));
                SignalPropertyChanged(nameof(HorizontalIndexArrayGridViewModel));
                SignalPropertyChanged(nameof(VerticalIndexArrayGridViewModel));
                SignalPropertyChanged(nameof(OutputArrayGridViewModel));
                SignalPropertyChanged(nameof(VerticalIndexIdentifier));
                SignalPropertyChanged(nameof(HorizontalIndexIdentifier));
                SignalPropertyChanged(nameof(VerticalIndexLabelHeight));

                // The argument is ignored; this redraws the highlight if the operating point can
                // be shown.
                ArrayChanged(Parameter);

                _horizontalIndexArrayGridViewModel.SignalStatusChanged();
                _verticalIndexArrayGridViewModel.SignalStatusChanged();
                _outputArrayGridViewModel.SignalStatusChanged();
            }

            if (e.PropertyName == "HighlightedProperty")
            {
                SignalPropertyChanged(nameof(HighlightedHorizontalIndexIdentifierText));
                SignalPropertyChanged(nameof(HighlightedVerticalIndexIdentifierText));
                SignalPropertyChanged(nameof(HighlightedOutputIdentifierText));
            }
        }

        /// <summary>
        /// Moves the vertical input into the polling group for its new priority. It returns early
        /// when there is no table or no vertical input. It reattaches only when the vertical index
        /// array and the output array are readable.
        /// </summary>
        protected void UpdateVerticalInputParameterPollingGroup()
        {
            if (_lookupTableParameter == null || _inputParameters[VerticalIndex] == null)
            {
                return;
            }

            _inputParameters[VerticalIndex].ValueUpdated -= InputChanged;

            _inputParameters[VerticalIndex].RemoveFromPollingGroup(_inputParameterPollingGroups[_inputParameters[VerticalIndex]], this);

            var pollingGroupProvider = PollingGroupProvider();

            _inputParameterPollingGroups[_inputParameters[VerticalIndex]] = pollingGroupProvider.GetParameterPollingGroup(_descriptor.UpdateVerticalInputParameterPriority);

            if (!_lookupTableParameter.IndexArrays[VerticalIndex].IsReadRestricted && !_lookupTableParameter.OutputArray.IsReadRestricted)
            {
                _inputParameters[VerticalIndex].ValueUpdated += InputChanged;
                _inputParameters[VerticalIndex].AddToPollingGroup(_inputParameterPollingGroups[_inputParameters[VerticalIndex]], this);
            }
        }

        /// <summary>
        /// Mirror of the vertical version for the horizontal input and horizontal index array.
        /// </summary>
        protected void UpdateHorizontalInputParameterPollingGroup()
        {
            if (_lookupTableParameter == null || _inputParameters[HorizontalIndex] == null)
            {
                return;
            }

            _inputParameters[HorizontalIndex].ValueUpdated -= InputChanged;

            _inputParameters[HorizontalIndex].RemoveFromPollingGroup(_inputParameterPollingGroups[_inputParameters[HorizontalIndex]], this);

            var pollingGroupProvider = PollingGroupProvider();

            _inputParameterPollingGroups[_inputParameters[HorizontalIndex]] = pollingGroupProvider.GetParameterPollingGroup(_descriptor.UpdateHorizontalInputParameterPriority);

            if (!_lookupTableParameter.IndexArrays[HorizontalIndex].IsReadRestricted && !_lookupTableParameter.OutputArray.IsReadRestricted)
            {
                _inputParameters[HorizontalIndex].ValueUpdated += InputChanged;
                _inputParameters[HorizontalIndex].AddToPollingGroup(_inputParameterPollingGroups[_inputParameters[HorizontalIndex]], this);
            }
        }

        /// <summary>
        /// The grids are registered and unregistered alongside the base so that each grid's own
        /// parameter follows the same registry.
        /// </summary>
        public override void Unregister(ParameterDocumentUserRegistry registry)
        {
            base.Unregister(registry);

            _horizontalIndexArrayGridViewModel.Unregister(registry);
            _verticalIndexArrayGridViewModel.Unregister(registry);
            _outputArrayGridViewModel.Unregister(registry);
        }

        public override void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            base.Register(registry, pollingGroupProvider);

            _horizontalIndexArrayGridViewModel.Register(registry, pollingGroupProvider);
            _verticalIndexArrayGridViewModel.Register(registry, pollingGroupProvider);
            _outputArrayGridViewModel.Register(registry, pollingGroupProvider);
        }

        /// <summary>
        /// Both hooks do nothing, so assigning or unassigning the output array leaves the grids and
        /// input subscriptions as they are.
        /// </summary>
        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
        }

        protected override void ParameterUnassigned()
        {
        }

        /// <summary>
        /// An array change redraws without the cache check, because index or output values can move
        /// while the inputs stay the same.
        /// </summary>
        private void ArrayChanged(IUpdateValue parameter)
        {
            if (!CanShowOperatingPoint())
            {
                return;
            }

            UpdateOperatingPoint();
        }

        /// <summary>
        /// Skips the redraw when both cached values exist and equal the current ones. For example,
        /// inputs unchanged at "1200" and "35" since the last highlight cause no work, while a
        /// change in either one redraws.
        /// </summary>
        private void InputChanged(IUpdateValue parameter)
        {
            if (!CanShowOperatingPoint())
            {
                return;
            }

            if (_cachedHorizInputParamValue != null && _cachedVertInputParamValue != null &&
                _inputParameters[HorizontalIndex].TextValue.Equals(_cachedHorizInputParamValue) &&
                _inputParameters[VerticalIndex].TextValue.Equals(_cachedVertInputParamValue))
            {
                return;
            }

            UpdateOperatingPoint();
        }

        /// <summary>
        /// The operating point needs a table, all three grids, both IndexArrays entries present and
        /// valued, and every input slot non-null and valued. It checks positions 0 and 1 directly,
        /// so SwapIndices does not matter here.
        /// </summary>
        private bool CanShowOperatingPoint()
        {
            if (_lookupTableParameter == null)
            {
                return false;
            }

            if (_horizontalIndexArrayGridViewModel == null || _verticalIndexArrayGridViewModel == null || _outputArrayGridViewModel == null)
            {
                return false;
            }

            if (_lookupTableParameter.IndexArrays[0] == null || !_lookupTableParameter.IndexArrays[0].IsValued ||
                _lookupTableParameter.IndexArrays[1] == null || !_lookupTableParameter.IndexArrays[1].IsValued)
            {
                return false;
            }

            if (_inputParameters == null || _inputParameters.Any(inputParam => inputParam == null || !inputParam.IsValued))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// The cache is updated before highlighting so that the next InputChanged with the same
        /// values returns early.
        /// </summary>
        private void UpdateOperatingPoint()
        {
            _cachedHorizInputParamValue = _inputParameters[HorizontalIndex].TextValue;
            _cachedVertInputParamValue = _inputParameters[VerticalIndex].TextValue;

            HighlightCells();
        }

        /// <summary>
        /// Empty arrays remove all highlights; the null-conditionals allow calls before the grids
        /// exist or after Dispose.
        /// </summary>
        private void ClearHighlightedCells()
        {
            _horizontalIndexArrayGridViewModel?.HighlightCells(new CellReference[0]);
            _verticalIndexArrayGridViewModel?.HighlightCells(new CellReference[0]);
            _outputArrayGridViewModel?.HighlightCells(new CellReference[0]);
        }

        /// <summary>
        /// Each AscendingLookup result is taken as the upper of two neighbouring positions, and the
        /// cells at result-1 and result are marked. For a horizontal result of 3 and a vertical
        /// result of 2, the horizontal grid marks (0,2) and (0,3) and the vertical grid (1,0) and
        /// (2,0). The output grid marks the 2×2 block (1,2), (1,3), (2,2) and (2,3).
        /// </summary>
        private void HighlightCells()
        {
            var horizontalIndex = _lookupTableParameter.IndexArrays[HorizontalIndex].AscendingLookup(_inputParameters[HorizontalIndex].TextValue, true);
            var verticalIndex = _lookupTableParameter.IndexArrays[VerticalIndex].AscendingLookup(_inputParameters[VerticalIndex].TextValue, true);

            var horizontalCells = new[] { new CellReference(0, horizontalIndex - 1), new CellReference(0, horizontalIndex) };
            var verticalCells = new[] { new CellReference(verticalIndex - 1, 0), new CellReference(verticalIndex, 0) };
            var outputCells = new[] { new CellReference(verticalIndex - 1, horizontalIndex - 1), new CellReference(verticalIndex - 1, horizontalIndex), new CellReference(verticalIndex, horizontalIndex - 1), new CellReference(verticalIndex, horizontalIndex) };

            _horizontalIndexArrayGridViewModel.HighlightCells(horizontalCells);
            _verticalIndexArrayGridViewModel.HighlightCells(verticalCells);
            _outputArrayGridViewModel.HighlightCells(outputCells);
        }

        /// <summary>
        /// Marks the cells that differ from another table, but only when Value.SizeEquals reports a
        /// size match. All three grids switch to yellow until the descriptor's HighlightColor
        /// changes again.
        /// </summary>
        public void HighlightDifferences(LookupTableParameter otherTableParam)
        {
            if (_lookupTableParameter == null || otherTableParam == null || !_lookupTableParameter.Value.SizeEquals(otherTableParam.Value))
            {
                return;
            }

            // Each axis is compared with the same axis of the other table, using this component's
            // current orientation.
            var horizIndexDiff = _lookupTableParameter.IndexArrays[HorizontalIndex].GetDifferenceIndexes(otherTableParam.IndexArrays[HorizontalIndex]);
            var vertIndexDiff = _lookupTableParameter.IndexArrays[VerticalIndex].GetDifferenceIndexes(otherTableParam.IndexArrays[VerticalIndex]);
            var outputIndexDiff = _lookupTableParameter.OutputArray.GetDifferenceIndexes(otherTableParam.OutputArray);

            _horizontalIndexArrayGridViewModel.HighlightColor = new SerializableColor(SerializableColor.KnownColor.Yellow);
            _verticalIndexArrayGridViewModel.HighlightColor = _horizontalIndexArrayGridViewModel.HighlightColor;
            _outputArrayGridViewModel.HighlightColor = _horizontalIndexArrayGridViewModel.HighlightColor;

            // Each grid's own column count turns the flat indexes into cells, so the one-column
            // vertical grid maps index 3 to (3,0).
            _verticalIndexArrayGridViewModel.HighlightCells(GetDifferenceCells(vertIndexDiff, _verticalIndexArrayGridViewModel.ColumnCount));
            _horizontalIndexArrayGridViewModel.HighlightCells(GetDifferenceCells(horizIndexDiff, _horizontalIndexArrayGridViewModel.ColumnCount));
            _outputArrayGridViewModel.HighlightCells(GetDifferenceCells(outputIndexDiff, _outputArrayGridViewModel.ColumnCount));
        }

        /// <summary>
        /// Converts flat indexes to row and column with division and remainder; with 5 columns,
        /// index 12 becomes (2,2). Columns must be non-zero, and an empty input gives an empty
        /// array, which clears the highlights.
        /// </summary>
        private CellReference[] GetDifferenceCells(int[] indexes, int columns)
        {
            var cells = new List<CellReference>();

            foreach (var index in indexes)
            {
                cells.Add(new CellReference(index / columns, index % columns));
            }

            return cells.ToArray();
        }
    }
}
