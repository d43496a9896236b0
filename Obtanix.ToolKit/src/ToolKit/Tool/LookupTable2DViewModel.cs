/*
 * Shows a lookup table that has one index as two single-column grids, one for the index values and
 * one for the output values, and highlights the cells around the current value of a separate input
 * parameter. GetParameter finds the table parameter by name, resolves its input parameter and gets
 * a polling group for it. SecurityLevelChanged subscribes ArrayChanged and InputChanged only when
 * both arrays are readable. Those handlers check CanShowOperatingPoint, cache the input's text
 * value and recompute the highlighted cells. ParametersUnavailable undoes the subscriptions, and
 * DescriptorPropertyChanged forwards label, format, priority and color edits to the two grids.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Obtanix.ToolKit.Tool
{
    public class LookupTable2DViewModel : SingleParameterComponentViewModel
    {
        private readonly LookupTable2DDescriptor _descriptor;
        private ArrayGridDescriptor _indexArrayGridDescriptor;
        private ArrayGridViewModel _indexArrayGridViewModel;
        private ArrayGridDescriptor _outputArrayGridDescriptor;
        private ArrayGridViewModel _outputArrayGridViewModel;
        private LookupTableParameter _lookupTableParameter;
        /// <summary>
        /// Text value of the input parameter that produced the current highlight. InputChanged
        /// compares against it to skip repeated values, and it is reset to null whenever the
        /// subscriptions are torn down so that the next update always highlights again.
        /// </summary>
        private TextValue _cachedInputParamValue;
        private IBasicParameter _inputParameter;
        /// <summary>
        /// Polling group chosen by UpdateInputParameterPriority. It must be the same group the
        /// input was added to, because removal passes this field back.
        /// </summary>
        private IParameterPollingGroup _inputParameterPollingGroup;

        public LookupTable2DViewModel(LookupTable2DDescriptor descriptor, AbstractClipboard clipboard,
            ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            IUserInteraction userInteraction, IServiceProvider serviceProvider, bool readOnly = false)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _descriptor = descriptor;
            Initialize();

            // The lambdas are evaluated whenever the grid asks, so later descriptor edits and a
            // newly bound table parameter are picked up. The name is null while no table parameter
            // is bound. The index grid always has Rows cells.
            _indexArrayGridDescriptor = new ArrayGridDescriptor(() => _lookupTableParameter?.IndexArrays[0].Name,
                () => descriptor.IndexNumberFormat,
                () => descriptor.UpdateIndexContinuously,
                () => descriptor.UpdateIndexPriority,
                () => DeviceName,
                () => descriptor.IndexHelpInformation,
                descriptor.Rows);

            _indexArrayGridViewModel = new ArrayGridViewModel(_indexArrayGridDescriptor, LookupTable2DDescriptor.DefaultRowHeight, _descriptor.HighlightColor, clipboard, registry, pollingGroupProvider,
                descriptor.Rows, 1, userInteraction, serviceProvider, readOnly);

            // The output grid is sized by OutputArraySize, so with range indexing it has one cell
            // fewer than the index grid.
            _outputArrayGridDescriptor = new ArrayGridDescriptor(() => _lookupTableParameter?.OutputArray.Name,
                () => descriptor.OutputNumberFormat,
                () => descriptor.UpdateOutputContinuously,
                () => descriptor.UpdateOutputPriority,
                () => DeviceName,
                () => descriptor.OutputHelpInformation,
                OutputArraySize);

            _outputArrayGridViewModel = new ArrayGridViewModel(_outputArrayGridDescriptor, LookupTable2DDescriptor.DefaultRowHeight, _descriptor.HighlightColor, clipboard, registry, pollingGroupProvider,
                OutputArraySize, 1, userInteraction, serviceProvider, readOnly);
        }

        public override void Dispose()
        {
            // The base is disposed before the grids. Nulling them afterwards makes
            // CanShowOperatingPoint return false and ClearHighlightedCells a no-op for any late
            // callback.
            base.Dispose();

            _indexArrayGridViewModel?.Dispose();
            _indexArrayGridViewModel = null;
            _outputArrayGridViewModel?.Dispose();
            _outputArrayGridViewModel = null;
        }

        /// <summary>
        /// For example, label "Speed" and units "rpm" give "Speed (rpm)". The highlight regex in
        /// HighlightedIndexIdentifierText is matched against this combined string.
        /// </summary>
        public string IndexIdentifier => _descriptor.IndexLabel + " (" + _descriptor.IndexUnits + ")";

        public string OutputIdentifier => _descriptor.OutputLabel + " (" + _descriptor.OutputUnits + ")";

        public ArrayGridViewModel IndexArrayGridViewModel => _indexArrayGridViewModel;

        public ArrayGridViewModel OutputArrayGridViewModel => _outputArrayGridViewModel;

        public int MarginLeft
        {
            get { return LookupTable2DDescriptor.LeftMargin; }
        }

        public int MarginTop
        {
            get { return LookupTable2DDescriptor.TopMargin; }
        }

        public int MarginRight
        {
            get { return LookupTable2DDescriptor.RightMargin; }
        }

        public int MarginBottom
        {
            get { return LookupTable2DDescriptor.BottomMargin; }
        }

        public int LabelMarginLeft
        {
            get { return LookupTable2DDescriptor.LabelLeftRightMargin; }
        }

        public int LabelMarginTop
        {
            get { return LookupTable2DDescriptor.LabelTopMargin; }
        }

        public int LabelMarginRight
        {
            get { return LookupTable2DDescriptor.LabelLeftRightMargin; }
        }

        public int LabelMarginBottom
        {
            get { return LookupTable2DDescriptor.LabelBottomMargin; }
        }

        public int LabelHeight
        {
            get { return LookupTable2DDescriptor.DefaultLabelHeight; }
        }

        public int ArrayGridRightMargin
        {
            get { return LookupTable2DDescriptor.ArrayGridRightMargin; }
        }

        public int OutputArrayGridLeftMargin
        {
            get { return LookupTable2DDescriptor.OutputArrayGridLeftMargin; }
        }

        /// <summary>
        /// Only the output setting counts here; the index grid reads UpdateIndexContinuously
        /// through its own descriptor.
        /// </summary>
        public override bool UpdateContinuously
        {
            get { return _descriptor.UpdateOutputContinuously; }
        }

        /// <summary>
        /// Rows = 5 gives 5 output cells normally and 4 with range indexing. This matches
        /// HighlightCells, which in range mode marks a single output cell at inputIndex - 1.
        /// </summary>
        public int OutputArraySize => !_descriptor.IsRangeIndexing ? _descriptor.Rows : _descriptor.Rows - 1;

        /// <summary>
        /// Only range indexing offsets the output grid vertically; otherwise the margin is 0.
        /// </summary>
        public int OutputArrayGridTopBottomMargin => !_descriptor.IsRangeIndexing ? 0 : 9;

        /// <summary>
        /// Matches are produced only when the highlighted property is the index label or units; any
        /// other property gives null. Because the identifier joins both, a match can fall in either
        /// part.
        /// </summary>
        public MatchCollection HighlightedIndexIdentifierText =>
            (_descriptor.HighlightedProperty != null) &&
            ((_descriptor.HighlightedProperty.PropertyName == "IndexLabel") || (_descriptor.HighlightedProperty.PropertyName == "IndexUnits")) ?
                _descriptor.HighlightedProperty.Regex.Matches(IndexIdentifier) : null;

        public MatchCollection HighlightedOutputIdentifierText =>
            (_descriptor.HighlightedProperty != null) &&
            ((_descriptor.HighlightedProperty.PropertyName == "OutputLabel") || (_descriptor.HighlightedProperty.PropertyName == "OutputUnits")) ?
                _descriptor.HighlightedProperty.Regex.Matches(OutputIdentifier) : null;

        /// <summary>
        /// The getter reads only the index grid; the setter writes both grids so they stay in step.
        /// </summary>
        public bool IsMetroStyle
        {
            get
            {
                return _indexArrayGridViewModel.IsMetroStyle;
            }
            set
            {
                _indexArrayGridViewModel.IsMetroStyle = value;
                _outputArrayGridViewModel.IsMetroStyle = value;
                SignalPropertyChanged(nameof(IsMetroStyle));
            }
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // This returns false until GetParameter has stored a table parameter. Beyond that, the
            // table must have exactly one index and the same range mode as the descriptor, and the
            // candidate's array size must equal Rows. Example: Rows = 5 rejects a 6-element index
            // array.
            return (_lookupTableParameter != null) && (_lookupTableParameter.Descriptor.IndexCount == 1) && (_lookupTableParameter.Descriptor.IsRangeIndexing == _descriptor.IsRangeIndexing) &&
                (parameter.Descriptor.DataTypeDescriptor is IArrayDescriptor) && 
                (((IArrayDescriptor) parameter.Descriptor.DataTypeDescriptor).Size == _descriptor.Rows);
        }

        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            // Storing the table parameter here is a side effect the rest of the class depends on:
            // compatibility, subscriptions and highlighting all read this field.
            _lookupTableParameter = paramDocument.GetTableParameter(ParameterName);

            if (_lookupTableParameter == null)
                return null;

            if (_lookupTableParameter.InputParameterNames[0] != null)
            {
                // The input parameter is only resolved here. It is not added to the polling group
                // or subscribed until SecurityLevelChanged or UpdateInputParameterPollingGroup
                // runs with readable arrays.
                _inputParameter = paramDocument.Parameter(_lookupTableParameter.InputParameterNames[0]);

                if (_inputParameter != null)
                {
                    var pollingProvider = PollingGroupProvider();
                    _inputParameterPollingGroup = pollingProvider.GetParameterPollingGroup(_descriptor.UpdateInputParameterPriority);
                }
            }

            // The first index array, not the whole table, becomes the component's parameter, so
            // the base class checks and tracks that array.
            return _lookupTableParameter.IndexArrays[0];
        }

        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
        {
            base.ParametersUnavailable(pollingGroupProvider);

            // Cache and highlights are cleared first, while the grids still show the old table.
            _cachedInputParamValue = null;
            ClearHighlightedCells();

            if (_inputParameter != null)
            {
                _inputParameter.ValueUpdated -= InputChanged;
                // Removal uses the group stored at subscription time. Nulling the field afterwards
                // keeps a stale group from being reused.
                _inputParameter.RemoveFromPollingGroup(_inputParameterPollingGroup, this);
                _inputParameter = null;
            }

            _inputParameterPollingGroup = null;

            if (_lookupTableParameter != null)
            {
                // The arrays are null-checked here, unlike in SecurityLevelChanged, because the
                // table may be torn down in any state.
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
        }

        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            base.SecurityLevelChanged(pollingGroupProvider);

            _cachedInputParamValue = null;
            ClearHighlightedCells();

            if (_lookupTableParameter == null)
                return;

            // Every handler is detached unconditionally before the conditional re-add. Removing a
            // handler that was never added is harmless for C# events, and this prevents double
            // subscriptions when the security level changes repeatedly.
            _lookupTableParameter.IndexArrays[0].ValueUpdated -= ArrayChanged;
            _lookupTableParameter.OutputArray.ValueUpdated -= ArrayChanged;

            if (_inputParameter != null)
            {
                _inputParameter.ValueUpdated -= InputChanged;
                _inputParameter.RemoveFromPollingGroup(_inputParameterPollingGroup, this);
            }

            // If either array is read-restricted, nothing is resubscribed, so no operating point
            // is shown and the highlights stay cleared.
            if (!_lookupTableParameter.IndexArrays[0].IsReadRestricted &&
                !_lookupTableParameter.OutputArray.IsReadRestricted)
            {
                _lookupTableParameter.IndexArrays[0].ValueUpdated += ArrayChanged;
                _lookupTableParameter.OutputArray.ValueUpdated += ArrayChanged;

                if (_inputParameter != null)
                {
                    _inputParameter.ValueUpdated += InputChanged;
                    // A fresh group is fetched from the provider passed in, rather than reusing
                    // the previous field value.
                    _inputParameterPollingGroup = pollingGroupProvider.GetParameterPollingGroup(_descriptor.UpdateInputParameterPriority);
                    _inputParameter.AddToPollingGroup(_inputParameterPollingGroup, this);
                }
            }
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            // Each branch maps one descriptor property name to the notification or grid update it
            // affects. Names not listed here only reach the base class.
            if ((e.PropertyName == "IndexLabel") || (e.PropertyName == "IndexUnits"))
                SignalPropertyChanged(nameof(IndexIdentifier));

            if ((e.PropertyName == "OutputLabel") || (e.PropertyName == "OutputUnits"))
                SignalPropertyChanged(nameof(OutputIdentifier));

            if (e.PropertyName == "HighlightColor")
            {
                // This also replaces any yellow set by HighlightDifferences, since both grids get
                // the descriptor's color back.
                _indexArrayGridViewModel.HighlightColor = _descriptor.HighlightColor;
                _outputArrayGridViewModel.HighlightColor = _descriptor.HighlightColor;
            }

            if (e.PropertyName == "UpdateIndexContinuously")
            {
                _indexArrayGridDescriptor.UpdateContinuouslyChanged();
            }

            if (e.PropertyName == "UpdateOutputContinuously")
            {
                _outputArrayGridDescriptor.UpdateContinuouslyChanged();
            }

            if (e.PropertyName == "UpdateIndexPriority")
            {
                _indexArrayGridDescriptor.UpdatePriorityChanged();
            }

            if (e.PropertyName == "UpdateOutputPriority")
            {
                _outputArrayGridDescriptor.UpdatePriorityChanged();
            }

            if (e.PropertyName == "UpdateInputParameterPriority")
            {
                // Only the input parameter's polling group depends on this priority; the grids
                // handle their own priorities through their descriptors.
                UpdateInputParameterPollingGroup();
            }

            if (e.PropertyName == "IndexNumberFormat")
            {
                _indexArrayGridDescriptor.NumberFormatChanged();
            }

            if (e.PropertyName == "OutputNumberFormat")
            {
                _outputArrayGridDescriptor.NumberFormatChanged();
            }

            if (e.PropertyName == "HighlightedProperty")
            {
                SignalPropertyChanged(nameof(HighlightedIndexIdentifierText));
                SignalPropertyChanged(nameof(HighlightedOutputIdentifierText));
            }
        }

        protected void UpdateInputParameterPollingGroup()
        {
            // Without an input parameter there is no subscription to move.
            if (_inputParameter == null)
                return;

            _inputParameter.ValueUpdated -= InputChanged;
            // The parameter must leave the old group before joining the new one, otherwise it
            // stays polled at the old priority.
            _inputParameter.RemoveFromPollingGroup(_inputParameterPollingGroup, this);

            var pollingProvider = PollingGroupProvider();
            _inputParameterPollingGroup = pollingProvider.GetParameterPollingGroup(_descriptor.UpdateInputParameterPriority);

            // This applies the same readability rule as SecurityLevelChanged, so a priority change
            // cannot subscribe a restricted table.
            if (!_lookupTableParameter.IndexArrays[0].IsReadRestricted &&
                !_lookupTableParameter.OutputArray.IsReadRestricted)
            {
                _inputParameter.ValueUpdated += InputChanged;
                _inputParameter.AddToPollingGroup(_inputParameterPollingGroup, this);
            }
        }

        public override void Unregister(ParameterDocumentUserRegistry registry)
        {
            // Both registration methods handle the base first and then the two child grids, which
            // register with the same registry as this component.
            base.Unregister(registry);

            _indexArrayGridViewModel.Unregister(registry);
            _outputArrayGridViewModel.Unregister(registry);
        }

        public override void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            base.Register(registry, pollingGroupProvider);

            _indexArrayGridViewModel.Register(registry, pollingGroupProvider);
            _outputArrayGridViewModel.Register(registry, pollingGroupProvider);
        }

        /// <summary>
        /// No work is done on assignment or unassignment; subscriptions are driven by
        /// SecurityLevelChanged instead.
        /// </summary>
        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
        }

        protected override void ParameterUnassigned()
        {
        }

        /// <summary>
        /// A change to either array can move the operating point even when the input is unchanged,
        /// so there is no cache check here.
        /// </summary>
        void ArrayChanged(IUpdateValue parameter)
        {
            if (!CanShowOperatingPoint())
                return;

            UpdateOperatingPoint();
        }

        void InputChanged(IUpdateValue parameter)
        {
            if (!CanShowOperatingPoint())
                return;

            // This skips recomputation when the polled input text is unchanged since the last
            // highlight.
            if ((_cachedInputParamValue != null) && _inputParameter.TextValue.Equals(_cachedInputParamValue))
                return;

            UpdateOperatingPoint();
        }

        /// <summary>
        /// Every reference that HighlightCells dereferences, apart from the output array, must be
        /// present, and both the index array and the input must hold values.
        /// </summary>
        private bool CanShowOperatingPoint()
        {
            if (_lookupTableParameter == null)
                return false;

            if ((_indexArrayGridViewModel == null) || (_outputArrayGridViewModel == null))
                return false;

            if ((_lookupTableParameter.IndexArrays[0] == null) || (!_lookupTableParameter.IndexArrays[0].IsValued))
                return false;

            if ((_inputParameter == null) || (!_inputParameter.IsValued))
                return false;

            return true;
        }

        private void UpdateOperatingPoint()
        {
            // The input is cached before highlighting so that InputChanged can compare against it
            // later.
            _cachedInputParamValue = _inputParameter.TextValue;
            HighlightCells();
        }

        private void ClearHighlightedCells()
        {
            _indexArrayGridViewModel?.HighlightCells(new CellReference[0]);
            _outputArrayGridViewModel?.HighlightCells(new CellReference[0]);
        }

        private void HighlightCells()
        {            
            // The second argument is true only without range indexing. The result is used as a row
            // number in the grids.
            var inputIndex = _lookupTableParameter.IndexArrays[0].AscendingLookup(_inputParameter.TextValue, !_descriptor.IsRangeIndexing);
            // The two cells just above and at inputIndex are marked. For example, inputIndex 3
            // highlights index rows 2 and 3.
            var indices = new[]{ new CellReference(inputIndex - 1, 0), new CellReference(inputIndex, 0) };

            _indexArrayGridViewModel.HighlightCells(indices);
            // In range mode only output row inputIndex - 1 is marked, for example row 2 for
            // inputIndex 3. Otherwise the output grid gets the same two rows as the index grid.
            _outputArrayGridViewModel.HighlightCells(_descriptor.IsRangeIndexing ? new CellReference[] { new CellReference(inputIndex - 1, 0)} : indices);
        }

        public void HighlightDifferences(LookupTableParameter otherTableParam)
        {
            // The comparison is skipped when either table is missing or the sizes differ, because
            // difference indexes are used directly as row numbers.
            if ((_lookupTableParameter == null) || (otherTableParam == null) || (!_lookupTableParameter.Value.SizeEquals(otherTableParam.Value)))
                return;

            var indexOffset = _lookupTableParameter.IndexArrays[0].GetDifferenceIndexes(otherTableParam.IndexArrays[0]);
            var tableOffset = _lookupTableParameter.OutputArray.GetDifferenceIndexes(otherTableParam.OutputArray);

            // Yellow overrides the descriptor's highlight color on both grids until the
            // HighlightColor property changes again.
            _indexArrayGridViewModel.HighlightColor = new SerializableColor(SerializableColor.KnownColor.Yellow);
            _outputArrayGridViewModel.HighlightColor = _indexArrayGridViewModel.HighlightColor;

            _indexArrayGridViewModel.HighlightCells(GetDifferenceCells(indexOffset));
            _outputArrayGridViewModel.HighlightCells(GetDifferenceCells(tableOffset));
        }

        /// <summary>
        /// Each difference index becomes a row in column 0, since both grids have one column. An
        /// empty input gives an empty array.
        /// </summary>
        private CellReference[] GetDifferenceCells(int[] indexes)
        {
            var refs = new List<CellReference>();
            foreach (var index in indexes)
            {
                refs.Add(new CellReference(index, 0));
            }

            return refs.ToArray();
        }
    }
}
