using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A view of a tool offered in a list the user ticks (the views to import, the views to share
    /// pages with).
    /// </summary>
    public class SelectableViewViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public SelectableViewViewModel(BaseView view)
        {
            View = view;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BaseView View { get; }

        public string Name => View.ToString();

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
