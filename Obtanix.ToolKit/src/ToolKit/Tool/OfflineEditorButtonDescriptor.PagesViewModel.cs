using System;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKit.Tool
{
    public partial class OfflineEditorButtonDescriptor
    {
        [NonSerialized]
        private PagesViewModel _pagesViewModel;

        /// <summary>
        /// The pages view model of the open offline editor, set by the editor while it shows the
        /// button's pages; never saved.
        /// </summary>
        public PagesViewModel PagesViewModel
        {
            get { return _pagesViewModel; }
            set { _pagesViewModel = value; }
        }
    }
}
