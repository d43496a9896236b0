using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The page views bind to the page view model's own properties (e.g. whether a quick tool page
    /// is empty), which a subclass signals as they change.
    /// </summary>
    public abstract partial class PageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
