using System;

namespace Obtanix.ToolKit.Tool
{
    public partial class Page
    {
        [NonSerialized]
        private PageContainerCollection _pageContainers;

        /// <summary>
        /// Always empty: a page holds controls, not pages or folders.
        /// </summary>
        public PageContainerCollection PageContainers => _pageContainers ?? (_pageContainers = new PageContainerCollection(this));
    }
}
