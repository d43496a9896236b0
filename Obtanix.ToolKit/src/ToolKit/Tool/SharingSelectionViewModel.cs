using System;
using System.Collections.ObjectModel;
using System.Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Shares a page folder with other views of the tool: the list offers the views of the same
    /// kind (online or settings) that do not hold the folder yet; Share puts the folder, with its
    /// pages, at the end of each view ticked, so that it stands in all of them.
    /// </summary>
    public class SharingSelectionViewModel : IDisposable
    {
        private readonly PageFolderDescriptor _pageFolder;
        private readonly IUserInteraction _userInteraction;

        public SharingSelectionViewModel(ToolDocument toolDocument, PageFolderDescriptor pageFolder, IUserInteraction userInteraction)
        {
            _pageFolder = pageFolder;
            _userInteraction = userInteraction;
            var holdingViews = toolDocument.AllViews.Where(HoldsFolder).ToList();
            foreach (var view in toolDocument.AllViews.Where(view => !holdingViews.Contains(view)
                && holdingViews.Any(holdingView => holdingView.GetType() == view.GetType())))
            {
                Views.Add(new SelectableViewViewModel(view));
            }
        }

        public ObservableCollection<SelectableViewViewModel> Views { get; } = new ObservableCollection<SelectableViewViewModel>();

        public bool CanShare()
        {
            return Views.Any(view => view.IsSelected);
        }

        public void Share()
        {
            foreach (var selected in Views.Where(view => view.IsSelected).ToList())
            {
                if (!selected.View.CanParent(_pageFolder))
                {
                    _userInteraction.WarnUser(ToolKitApplication.ProductName, "The folder '" + _pageFolder.DisplayName + "' cannot be shared with " + selected.Name + ".");
                    continue;
                }
                selected.View.PageContainers.AddFolder(_pageFolder);
                Views.Remove(selected);
            }
        }

        public void Dispose()
        {
            Views.Clear();
        }

        private bool HoldsFolder(BaseView view)
        {
            bool found = false;
            view.ForEachNodeInGraph<PageFolderDescriptor>(folder =>
            {
                found = folder == _pageFolder;
                return !found;
            });
            return found;
        }
    }
}
