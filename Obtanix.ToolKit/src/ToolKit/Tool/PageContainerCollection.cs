using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The pages and folders directly inside a view, a folder or a page, in order. It holds none
    /// itself: it works on the owner's children, so the owner stays the one parent.
    /// </summary>
    public partial class PageContainerCollection : IPageContainerCollection
    {
        private readonly IToolGraphNode _owner;

        public PageContainerCollection(IToolGraphNode owner)
        {
            _owner = owner;
        }

        public IToolGraphNode Owner => _owner;

        public int Count => Containers.Count();

        /// <summary>
        /// The pages at any depth below the owner.
        /// </summary>
        public int PageCount => Pages.Count();

        /// <summary>
        /// The pages at any depth, depth first in order.
        /// </summary>
        public IEnumerable<Page> Pages => Containers.SelectMany(container => container is Page page ? new[] { page } : container.PageContainers.Pages);

        public void AddPage(Page page)
        {
            _owner.AddChild(page);
        }

        public void AddFolder(PageFolderDescriptor pageFolder)
        {
            _owner.AddChild(pageFolder);
        }

        public void Delete(IPageContainer pageContainer)
        {
            _owner.RemoveChild(pageContainer);
        }

        public IEnumerator<IPageContainer> GetEnumerator()
        {
            return Containers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private IEnumerable<IPageContainer> Containers => _owner.Children.OfType<IPageContainer>().ToList();
    }
}
