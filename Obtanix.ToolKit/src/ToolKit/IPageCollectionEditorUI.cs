/*
 * Declares the contract for a page list editor view. Listeners receive insert, delete, rename,
 * move, view, share and localization requests through Guid-keyed events. They drive the view back
 * through the Allow and Show methods, which switch single commands on or off, and through update
 * methods that push names and image keys keyed by page Guid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Reports a rename as the page's Guid with the newly entered name.
    /// </summary>
    public delegate void PageRenamedHandler(Guid pageGuid, string newName);
    /// <summary>
    /// Reports a move as the page's Guid and the index it now occupies.
    /// </summary>
    public delegate void PageMovedHandler(Guid pageGuid, int newIndex);

    public interface IPageCollectionEditorUI
    {
        event Action<Guid> InsertPageBeforeRequested;
        event Action<Guid> InsertPageAfterRequested;
        event Action<Guid> DeletePageRequested;
        event PageRenamedHandler PageNameChanged;
        event Action<Guid> ViewPageRequested;
        event Action<Guid> EditPageLocalizationRequested;
        event PageMovedHandler PageMoved;
        event Action<Guid> SelectedPageChanged;
        event Action<Guid> SharePageRequested;

        Guid SelectedPage { get; set; }

        void SetPageImages(ImageList images);

        void UpdatePageNames(List<KeyValuePair<Guid, string>> pageNames);

        void UpdatePageImages(List<KeyValuePair<Guid, string>> pageImageKeys);

        void AllowPageDelete(bool allowed);
        void AllowPageEdit(bool allowed);
        void AllowPageRename(bool allowed);

        void ShowPageLocalization(bool show);
        void AllowPageLocalization(bool allowed);

        void RenameSelectedPage();

        void AllowNewPageBefore(bool allowed);

        void AllowNewPageAfter(bool allowed);

        void AllowPageMoveUp(bool allowed);

        void AllowPageMoveDown(bool allowed);

        void AllowNextPageNavigation(bool allowed);

        void AllowPreviousPageNavigation(bool allowed);

        void AllowPageShare(bool allowed);

        void ShowNewAndDelete(bool show);
    }
}
