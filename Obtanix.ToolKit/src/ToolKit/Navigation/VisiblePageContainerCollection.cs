using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// The pages and folders of one level that are shown: those of the full collection that no
    /// visibility rule hides. A page or folder nobody decides on is shown.
    /// </summary>
    public class VisiblePageContainerCollection : IPageContainerCollection
    {
        private readonly IDictionary<Guid, bool> _visibilities;

        /// <param name="visibilities">Whether each page or folder is shown, by guid; read at each use.</param>
        public VisiblePageContainerCollection(PageContainerCollection fullPageCollection, IDictionary<Guid, bool> visibilities)
        {
            FullPageCollection = fullPageCollection;
            _visibilities = visibilities;
        }

        public PageContainerCollection FullPageCollection { get; }

        public int Count => Enumerable.Count(this);

        public bool IsVisible(IPageContainer pageContainer)
        {
            return !_visibilities.TryGetValue(pageContainer.Guid, out bool visible) || visible;
        }

        /// <summary>
        /// The shown pages and folders inside one of this collection's folders.
        /// </summary>
        public VisiblePageContainerCollection GetChildren(IPageContainer pageContainer)
        {
            return new VisiblePageContainerCollection(pageContainer.PageContainers, _visibilities);
        }

        public IEnumerator<IPageContainer> GetEnumerator()
        {
            return FullPageCollection.Where(IsVisible).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
