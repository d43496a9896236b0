using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public partial class BaseView
    {
        /// <summary>
        /// The folder paths of the view's pages and folders.
        /// </summary>
        public PageContainerHierarchy PageContainerHierarchy => new PageContainerHierarchy(PageContainers);

        /// <summary>
        /// The parameter-driven visibility rules of the view's pages and folders. A rule sits beside
        /// the pages and folders it controls: in the view or in their folder.
        /// </summary>
        public IEnumerable<PageContainersVisibilityConfiguration> PageContainersVisibilityConfigurations =>
            new[] { (IToolGraphNode)this }.Concat(AllPageFolders)
                .SelectMany(node => node.Children.OfType<PageContainersVisibilityConfiguration>())
                .Distinct()
                .ToList();

        /// <summary>
        /// The rule that controls the page or folder; null when it is always shown.
        /// </summary>
        public PageContainersVisibilityConfiguration GetPageContainersVisibilityConfiguration(IPageContainer pageContainer)
        {
            return PageContainersVisibilityConfigurations.FirstOrDefault(configuration => configuration.ConfiguresPage(pageContainer.Guid));
        }

        /// <summary>
        /// Replaces the rule of the page or folder: its map leaves the old rule (a rule left with no
        /// page goes), and the new rule, unless null, is put beside the page or folder.
        /// </summary>
        public void UpdatePageContainersVisibilityConfiguration(IPageContainer pageContainer, PageContainersVisibilityConfiguration configuration)
        {
            BeginAggregatingChangeOperations("Change Page Visibility Configuration");
            try
            {
                var oldConfiguration = GetPageContainersVisibilityConfiguration(pageContainer);
                if (oldConfiguration != null)
                {
                    oldConfiguration.RemovePageContainerVisibilityMap(pageContainer);
                    if (!oldConfiguration.Guids.Any())
                    {
                        foreach (var parent in oldConfiguration.Parents.ToArray())
                        {
                            parent.RemoveChild(oldConfiguration);
                        }
                    }
                }

                if (configuration != null)
                {
                    var hierarchy = PageContainerHierarchy.GetParentHierarchy(pageContainer);
                    if (hierarchy.Count > 0)
                    {
                        hierarchy.Pop();
                    }
                    IToolGraphNode parent = hierarchy.Count > 0 ? hierarchy.Peek() : this;
                    parent.AddChild(configuration);
                }
            }
            finally
            {
                EndAggregatingChangeOperations();
            }
        }

        private IEnumerable<IToolGraphNode> AllPageFolders
        {
            get
            {
                var folders = new List<IToolGraphNode>();
                CollectFolders(PageContainers, folders);
                return folders;
            }
        }

        private static void CollectFolders(IEnumerable<IPageContainer> pageContainers, List<IToolGraphNode> folders)
        {
            foreach (var folder in pageContainers.OfType<PageFolderDescriptor>())
            {
                folders.Add(folder);
                CollectFolders(folder.PageContainers, folders);
            }
        }
    }
}
