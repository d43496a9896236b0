using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// One cell of an ArrayGridViewModel: the text of one array element and how the cell is shaded.
    /// </summary>
    public class ArrayGridCellViewModel : INotifyPropertyChanged
    {
        public enum BackgroundState
        {
            Normal,
            Highlighted
        }

        private string _parameterValue;
        private BackgroundState _background;
        private bool _hasFocus;

        public ArrayGridCellViewModel(int row, int column, uint arrayIndex)
        {
            Row = row;
            Column = column;
            ArrayIndex = arrayIndex;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Row { get; }

        public int Column { get; }

        /// <summary>The index of the array element the cell shows.</summary>
        public uint ArrayIndex { get; }

        public string ParameterValue
        {
            get { return _parameterValue; }
            set { Set(ref _parameterValue, value, nameof(ParameterValue)); }
        }

        public BackgroundState Background
        {
            get { return _background; }
            set { Set(ref _background, value, nameof(Background)); }
        }

        /// <summary>True for the current cell of the selection.</summary>
        public bool HasFocus
        {
            get { return _hasFocus; }
            set { Set(ref _hasFocus, value, nameof(HasFocus)); }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
