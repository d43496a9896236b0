using System.ComponentModel;
using System.Linq;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Edits the selected cells of an array grid with one value, in a dialog: the value starts as
    /// the upper left selected cell's; Apply writes it to every selected element through the grid
    /// (ArrayGridViewModel), once the grid accepts it for all of them.
    /// </summary>
    public class ArrayGridEditViewModel : INotifyPropertyChanged
    {
        private readonly ArrayGridViewModel _arrayGridViewModel;
        private string _value;
        private string _error = string.Empty;
        private bool? _dialogResult;

        public ArrayGridEditViewModel(ArrayGridViewModel arrayGridViewModel)
        {
            _arrayGridViewModel = arrayGridViewModel;
            _value = arrayGridViewModel.CellViewModels
                .FirstOrDefault(cell => arrayGridViewModel.IsInSelectedRange(cell.Row, cell.Column))?.ParameterValue ?? string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// E.g. "3 cells of Curve.Y".
        /// </summary>
        public string Title => string.Format("{0} {1} of {2}", SelectedCellCount, SelectedCellCount == 1 ? "cell" : "cells",
            _arrayGridViewModel.Descriptor?.ParameterName);

        public int SelectedCellCount => _arrayGridViewModel.SelectedCellCount;

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                SignalPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Why the value was not written; empty when it was, or before Apply.
        /// </summary>
        public string Error
        {
            get { return _error; }
            private set
            {
                _error = value;
                SignalPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// True once the value is written; the dialog closes then.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            private set
            {
                _dialogResult = value;
                SignalPropertyChanged(nameof(DialogResult));
            }
        }

        public bool CanApply()
        {
            return _arrayGridViewModel.CanEdit && SelectedCellCount > 0;
        }

        /// <summary>
        /// Writes the value to the selected elements; a value that is no number, or outside an
        /// element's allowed values, is refused with the reason in Error.
        /// </summary>
        public void Apply()
        {
            if (!CanApply())
            {
                return;
            }
            if (!_arrayGridViewModel.CanCommitValue(Value))
            {
                Error = _arrayGridViewModel.Error;
                return;
            }
            _arrayGridViewModel.CommitValue(Value);
            Error = string.Empty;
            DialogResult = true;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
