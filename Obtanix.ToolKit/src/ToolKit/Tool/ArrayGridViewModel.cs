using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// One array of a lookup table shown as a grid of RowCount by ColumnCount cells. The values
    /// come from an ArrayDataViewModel over the array the ArrayGridDescriptor names; cell (row,
    /// column) shows element row * ColumnCount + column, or column * RowCount + row when the grid is
    /// transposed. The user selects a range of cells, edits them with one value, and copies or
    /// pastes them through the clipboard; the owner highlights cells (the operating point, or the
    /// differences to another table).
    /// </summary>
    public class ArrayGridViewModel : INotifyPropertyChanged, IDisposable, IParameterDocumentUserRegistryUser
    {
        private readonly AbstractClipboard _clipboard;
        private readonly bool _readOnly;
        private readonly IUserInteraction _userInteraction;
        private readonly List<ArrayGridCellViewModel> _cellViewModels = new List<ArrayGridCellViewModel>();
        private CellSelectionRange _selection;
        private SerializableColor _highlightColor;
        private bool _isMetroStyle;
        private bool _isEditingCell;
        private string _editValue;
        private string _error = string.Empty;

        public ArrayGridViewModel(ArrayGridDescriptor descriptor, int cellHeight, SerializableColor highlightColor, AbstractClipboard clipboard,
            ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            int rowCount, int columnCount, IUserInteraction userInteraction, IServiceProvider serviceProvider, bool readOnly, bool transpose = false)
        {
            Descriptor = descriptor;
            CellHeight = cellHeight;
            _highlightColor = highlightColor;
            _clipboard = clipboard;
            _readOnly = readOnly;
            _userInteraction = userInteraction;
            RowCount = rowCount;
            ColumnCount = columnCount;
            IsTransposed = transpose;

            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    uint index = (uint)(transpose ? column * rowCount + row : row * columnCount + column);
                    _cellViewModels.Add(new ArrayGridCellViewModel(row, column, index));
                }
            }

            ArrayDataViewModel = new ArrayDataViewModel(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            ArrayDataViewModel.PropertyChanged += ArrayDataViewModelPropertyChanged;
            ArrayDataViewModel.ValueUpdated += ArrayValueUpdated;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when the cells are made anew; the view rebuilds the grid.</summary>
        public event Action LayoutChanged;

        /// <summary>Raised with the upper left cell and the row and column counts of the new selection.</summary>
        public event Action<int, int, int, int> SelectionChanged;

        public event Action SelectionCleared;

        public ArrayGridDescriptor Descriptor { get; }

        public ArrayDataViewModel ArrayDataViewModel { get; }

        public int CellHeight { get; }

        public int RowCount { get; }

        public int ColumnCount { get; }

        public bool IsTransposed { get; }

        /// <summary>The cells in row-major order of the grid.</summary>
        public IList<ArrayGridCellViewModel> CellViewModels => _cellViewModels;

        public ParameterStatus Status => ArrayDataViewModel.Status;

        public string Error
        {
            get { return string.IsNullOrEmpty(_error) ? ArrayDataViewModel.Error : _error; }
            private set
            {
                _error = value;
                SignalPropertyChanged(nameof(Error));
            }
        }

        public SerializableColor HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                _highlightColor = value;
                SignalPropertyChanged(nameof(HighlightColor));
            }
        }

        public bool IsMetroStyle
        {
            get { return _isMetroStyle; }
            set
            {
                if (_isMetroStyle == value)
                {
                    return;
                }
                _isMetroStyle = value;
                SignalPropertyChanged(nameof(IsMetroStyle));
            }
        }

        /// <summary>Cells can be selected once the array has values.</summary>
        public bool CanSelectCells => ArrayDataViewModel.IsValued;

        public bool CanEdit => !_readOnly && ArrayDataViewModel.AllowEditing;

        public int SelectedCellCount => _selection?.CellCount ?? 0;

        public bool IsEditingCell
        {
            get { return _isEditingCell; }
            private set
            {
                if (_isEditingCell == value)
                {
                    return;
                }
                _isEditingCell = value;
                SignalPropertyChanged(nameof(IsEditingCell));
            }
        }

        /// <summary>The text being entered for the selected cells.</summary>
        public string EditValue
        {
            get { return _editValue; }
            set
            {
                _editValue = value;
                SignalPropertyChanged(nameof(EditValue));
            }
        }

        public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            ArrayDataViewModel.Register(registry, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            ArrayDataViewModel.Unregister(registry);
        }

        /// <summary>Shades the given cells and no others; cells outside the grid are skipped.</summary>
        public void HighlightCells(CellReference[] cells)
        {
            var highlighted = new HashSet<int>(cells.Where(IsInGrid).Select(cell => cell.Row * ColumnCount + cell.Column));
            for (int i = 0; i < _cellViewModels.Count; i++)
            {
                _cellViewModels[i].Background = highlighted.Contains(i)
                    ? ArrayGridCellViewModel.BackgroundState.Highlighted
                    : ArrayGridCellViewModel.BackgroundState.Normal;
            }
        }

        /// <summary>The statuses of the array are raised again, e.g. for a view bound to a new grid.</summary>
        public void SignalStatusChanged()
        {
            SignalPropertyChanged(nameof(Status));
            SignalPropertyChanged(nameof(Error));
            SignalPropertyChanged(nameof(CanSelectCells));
        }

        /// <summary>Selects the rectangle between two corner cells, given in either order.</summary>
        public void SetSelectedRange(int startRow, int startColumn, int endRow, int endColumn)
        {
            if (!CanSelectCells)
            {
                return;
            }
            foreach (var cell in _cellViewModels)
            {
                cell.HasFocus = false;
            }
            _selection = new CellSelectionRange(new CellReference(startRow, startColumn), new CellReference(endRow, endColumn));
            var leftUpper = _selection.LeftUpper;
            SignalPropertyChanged(nameof(SelectedCellCount));
            SelectionChanged?.Invoke(leftUpper.Row, leftUpper.Column, _selection.Rows, _selection.Columns);
        }

        public bool IsInSelectedRange(int row, int column)
        {
            return _selection != null
                && row >= _selection.LeftUpper.Row && row <= _selection.RightLower.Row
                && column >= _selection.LeftUpper.Column && column <= _selection.RightLower.Column;
        }

        public void ClearSelection()
        {
            StopEditing();
            if (_selection == null)
            {
                return;
            }
            _selection = null;
            foreach (var cell in _cellViewModels)
            {
                cell.HasFocus = false;
            }
            SignalPropertyChanged(nameof(SelectedCellCount));
            SelectionCleared?.Invoke();
        }

        /// <summary>
        /// Starts editing the selected cells with the typed text, or with the value of the upper
        /// left cell when no text is given (a double click).
        /// </summary>
        public void RequestStartEditing(string text)
        {
            if (_selection == null || !CanEdit)
            {
                return;
            }
            EditValue = text ?? CellAt(_selection.LeftUpper).ParameterValue;
            IsEditingCell = true;
        }

        public bool CanEditSelectedCells() => CanEdit && SelectedCellCount > 0;

        /// <summary>
        /// Edits the selected cells with one value, in a dialog (ArrayGridEditViewModel).
        /// </summary>
        public void EditSelectedCells()
        {
            _userInteraction.ShowDialog(new ArrayGridEditViewModel(this));
        }

        public void StopEditing()
        {
            IsEditingCell = false;
        }

        /// <summary>Text that can still become a number, as typed so far.</summary>
        public bool IsPartialValueValid(string text, CultureInfo culture)
        {
            NumberFormatInfo format = culture.NumberFormat;
            if (string.IsNullOrEmpty(text) || text == format.NegativeSign || text == format.NumberDecimalSeparator
                || text == format.NegativeSign + format.NumberDecimalSeparator)
            {
                return true;
            }
            double value;
            // A trailing exponent mark or exponent sign is completed by the next character.
            string completed = text.EndsWith("e", StringComparison.OrdinalIgnoreCase) || text.EndsWith("e-", StringComparison.OrdinalIgnoreCase)
                || text.EndsWith("e+", StringComparison.OrdinalIgnoreCase) ? text + "0" : text;
            return double.TryParse(completed, NumberStyles.Float, culture, out value);
        }

        /// <summary>
        /// True when the text is a number every selected element may take; else Error tells why.
        /// </summary>
        public bool CanCommitValue(string text)
        {
            double value;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
            {
                Error = string.Format("\"{0}\" is not a number.", text);
                return false;
            }
            foreach (var cell in SelectedCells())
            {
                IWriteConstraint constraint = ArrayDataViewModel.GetWriteConstraint(cell.ArrayIndex);
                if (constraint != null && !constraint.IsValid(new TextValue(value.ToString(CultureInfo.InvariantCulture))))
                {
                    Error = string.Format("\"{0}\" is outside the allowed values.\n\nRange: {1} to {2}", text,
                        constraint.Minimum, constraint.Maximum);
                    return false;
                }
            }
            Error = string.Empty;
            return true;
        }

        /// <summary>Writes the value to every selected element and ends the edit.</summary>
        public void CommitValue(string text)
        {
            double value = double.Parse(text, NumberStyles.Float, CultureInfo.CurrentCulture);
            foreach (var cell in SelectedCells())
            {
                ArrayDataViewModel.WriteValue(cell.ArrayIndex, value);
            }
            StopEditing();
        }

        public bool CanCopy() => _selection != null && _clipboard != null;

        /// <summary>Puts the selected values on the clipboard as tab separated text and as CSV.</summary>
        public void Copy()
        {
            if (!CanCopy())
            {
                return;
            }
            var text = new StringBuilder();
            var csv = new StringBuilder();
            for (int row = _selection.LeftUpper.Row; row <= _selection.RightLower.Row; row++)
            {
                var values = new List<string>();
                for (int column = _selection.LeftUpper.Column; column <= _selection.RightLower.Column; column++)
                {
                    values.Add(CellAt(new CellReference(row, column)).ParameterValue);
                }
                text.AppendLine(string.Join("\t", values));
                csv.AppendLine(string.Join(",", values));
            }
            _clipboard.AddData(new Dictionary<AbstractClipboard.DataFormat, string>
            {
                { AbstractClipboard.DataFormat.Text, text.ToString() },
                { AbstractClipboard.DataFormat.CommaSeparatedValue, csv.ToString() }
            });
        }

        public bool CanPaste() => _selection != null && _clipboard != null && CanEdit;

        /// <summary>
        /// Writes the clipboard's rows of values into the grid from the upper left selected cell
        /// on; values falling outside the grid, and values that are no numbers, are left out.
        /// </summary>
        public void Paste()
        {
            if (!CanPaste())
            {
                return;
            }
            string[][] rows = _clipboard.ExtractData();
            if (rows == null)
            {
                return;
            }
            for (int r = 0; r < rows.Length; r++)
            {
                for (int c = 0; c < rows[r].Length; c++)
                {
                    var cell = new CellReference(_selection.LeftUpper.Row + r, _selection.LeftUpper.Column + c);
                    double value;
                    if (IsInGrid(cell) && double.TryParse(rows[r][c], NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                    {
                        ArrayDataViewModel.WriteValue(CellAt(cell).ArrayIndex, value);
                    }
                }
            }
        }

        public void Dispose()
        {
            ArrayDataViewModel.PropertyChanged -= ArrayDataViewModelPropertyChanged;
            ArrayDataViewModel.ValueUpdated -= ArrayValueUpdated;
            ArrayDataViewModel.Dispose();
        }

        private bool IsInGrid(CellReference cell)
        {
            return cell.Row >= 0 && cell.Row < RowCount && cell.Column >= 0 && cell.Column < ColumnCount;
        }

        private ArrayGridCellViewModel CellAt(CellReference cell)
        {
            return _cellViewModels[cell.Row * ColumnCount + cell.Column];
        }

        private IEnumerable<ArrayGridCellViewModel> SelectedCells()
        {
            return _selection == null
                ? Enumerable.Empty<ArrayGridCellViewModel>()
                : _cellViewModels.Where(cell => IsInSelectedRange(cell.Row, cell.Column)).ToList();
        }

        /// <summary>Shows the new values in the cells, formatted with the descriptor's number format.</summary>
        private void ArrayValueUpdated()
        {
            TextValue[] values = ArrayDataViewModel.ArrayValues;
            string format = Descriptor.NumberFormat.ToString();
            foreach (var cell in _cellViewModels)
            {
                cell.ParameterValue = cell.ArrayIndex < values.Length ? Format(values[cell.ArrayIndex], format) : string.Empty;
            }
            if (!CanSelectCells)
            {
                ClearSelection();
            }
            SignalPropertyChanged(nameof(CanSelectCells));
        }

        private static string Format(TextValue value, string format)
        {
            return value.IsNumeric && !string.IsNullOrEmpty(format)
                ? value.AsDouble().ToString(format, CultureInfo.CurrentCulture)
                : value.ToString();
        }

        private void ArrayDataViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ArrayDataViewModel.Status) || e.PropertyName == nameof(ArrayDataViewModel.Error))
            {
                SignalStatusChanged();
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
