using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// The page list as a tree for the page drop-down of the navigation bar: an entry knows the
    /// folder it was added to, so its path from the root is known.
    /// </summary>
    public partial class PageContainerViewModel : ITreeItemViewModel
    {
        private bool _isExpanded;

        public PageContainerViewModel Parent { get; private set; }

        public Guid Guid => PageContainer.Guid;

        public IEnumerable<ITreeItemViewModel> Hierarchy
        {
            get
            {
                var hierarchy = new List<ITreeItemViewModel>();
                for (var entry = this; entry != null; entry = entry.Parent)
                {
                    hierarchy.Insert(0, entry);
                }

                return hierarchy;
            }
        }

        public string SelectedValuePath => Name;

        public string DisplayValuePath => Name;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                SignalPropertyChanged(nameof(IsExpanded));
            }
        }

        public IEnumerable<ITreeItemViewModel> GetChildren()
        {
            return Children;
        }

        /// <summary>
        /// Called from the constructor: the entries added to Children get this one as their parent.
        /// </summary>
        private void FollowChildren()
        {
            Children.CollectionChanged += ChildrenChanged;
        }

        private void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var child in e.OldItems?.OfType<PageContainerViewModel>() ?? Enumerable.Empty<PageContainerViewModel>())
            {
                child.Parent = null;
            }

            foreach (var child in e.NewItems?.OfType<PageContainerViewModel>() ?? Enumerable.Empty<PageContainerViewModel>())
            {
                child.Parent = this;
            }
        }
    }
}
