using System.Collections.ObjectModel;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// One page or page folder in the page list: its name, icon and selection, and the entries
    /// it holds.
    /// </summary>
    public partial class PageContainerViewModel : INotifyPropertyChanged
    {
        private bool _designing;
        private bool _isSelected;

        public PageContainerViewModel(IPageContainer pageContainer, bool designing)
        {
            PageContainer = pageContainer;
            _designing = designing;
            Children = new ObservableCollection<PageContainerViewModel>();
            FollowChildren();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IPageContainer PageContainer { get; }

        /// <summary>
        /// The page this entry shows; null for a folder.
        /// </summary>
        public Page Page => PageContainer as Page;

        public ObservableCollection<PageContainerViewModel> Children { get; }

        public string Name => PageContainer.DisplayName;

        public bool Designing => _designing;

        /// <summary>
        /// The image of the entry: a shared page shows the sharing image.
        /// </summary>
        public string ItemImageKey => Page != null && Page.IsShared ? "PageSharingXAML" : "PageXAML";

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SignalPropertyChanged(nameof(IsSelected));
            }
        }

        public void ModeChanged(bool designing)
        {
            _designing = designing;
            SignalPropertyChanged(nameof(Designing));
            foreach (var child in Children)
            {
                child.ModeChanged(designing);
            }
        }

        /// <summary>
        /// ItemImageKey follows the page's sharing, which raises nothing itself: whoever changes
        /// the sharing calls this.
        /// </summary>
        public void SignalItemImageChanged()
        {
            SignalPropertyChanged(nameof(ItemImageKey));
        }

        internal void SignalNameChanged()
        {
            SignalPropertyChanged(nameof(Name));
            SignalPropertyChanged(nameof(SelectedValuePath));
            SignalPropertyChanged(nameof(DisplayValuePath));
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
