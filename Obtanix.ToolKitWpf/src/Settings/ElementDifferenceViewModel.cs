using System.ComponentModel;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// An element of a compared setting, highlighted when it differs from the other file.
    /// </summary>
    public class ElementDifferenceViewModel : INotifyPropertyChanged
    {
        private bool _isHighlighted;

        public ElementDifferenceViewModel(string value)
        {
            Value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Value { get; }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsHighlighted)));
            }
        }
    }
}
