using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKit.Tool
{
    public partial class PageContainerCollection
    {
        /// <summary>
        /// Adds a new page at the end, named "Page", "Page 2", ... so no two share a name.
        /// </summary>
        public Page AddPage()
        {
            var page = new Page(GetUniqueName("Page"));
            _owner.AddChild(page);
            return page;
        }

        /// <summary>
        /// Adds a new folder at the end, named "Folder", "Folder 2", ...
        /// </summary>
        public PageFolderDescriptor AddFolder()
        {
            var folder = new PageFolderDescriptor(GetUniqueName("Folder"));
            _owner.AddChild(folder);
            return folder;
        }

        /// <summary>
        /// Inserts a new folder just before the page or folder given.
        /// </summary>
        public PageFolderDescriptor InsertNewBefore(IPageContainer pageContainer)
        {
            var folder = new PageFolderDescriptor(GetUniqueName("Folder"));
            _owner.InsertChild(folder, _owner.IndexOf(pageContainer));
            return folder;
        }

        /// <summary>
        /// Inserts the page or folder (a new folder when none is given) just after the one given.
        /// </summary>
        public IPageContainer InsertNewAfter(IPageContainer pageContainer, IPageContainer newPageContainer)
        {
            var inserted = newPageContainer ?? new PageFolderDescriptor(GetUniqueName("Folder"));
            _owner.InsertChild(inserted, _owner.IndexOf(pageContainer) + 1);
            return inserted;
        }

        private string GetUniqueName(string name)
        {
            var names = new HashSet<string>(Containers.Select(container => container.DisplayName));
            if (!names.Contains(name))
            {
                return name;
            }
            int number = 2;
            while (names.Contains(name + " " + number))
            {
                number++;
            }
            return name + " " + number;
        }
    }
}
