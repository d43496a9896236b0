/*
 * Keeps a page list editor UI in step with a PageCollection and turns the editor's requests into
 * changes on that collection. A PageCollectionEnumerator taken from the collection tracks the
 * selected page, and insert, delete, move and button-enable logic all act on it. Changes to the
 * collection, page sharing and the localization culture all rebuild the editor's name and icon
 * lists through ShowPages. Pages and IsDesignMode should be set before the editor is used, since
 * most handlers read _pages or _pageEnumerator without null checks. After Dispose, any further
 * editor refresh throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Properties;
using System.Globalization;

namespace Obtanix.ToolKit
{
    public class PageCollectionUIController
    {
        /// <summary>
        /// Raised with the page to display: after an insert before or after a selected page, after
        /// a deletion that left no current page, or when the editor asks to view a page.
        /// </summary>
        public event Action<Page> ViewPageRequested;
        public event Action<Page> SharePageRequested;

        /// <summary>
        /// Image keys registered in CreatePageImageList and assigned per page in ShowPages; the two
        /// places must use the same strings.
        /// </summary>
        private const string _pageImageKey = "Page";
        private const string _sharedPageImageKey = "SharedPage";

        private IPageCollectionEditorUI _pageCollectionEditorUI;
        private PageCollection _pages;
        /// <summary>
        /// Cursor over _pages that stands for the selected page; SelectedPageChanged keeps it in
        /// step with the editor's selection, and delete and move act on it.
        /// </summary>
        private PageCollectionEnumerator _pageEnumerator;
        private IWin32Window _owner;
        private bool _isDesignMode;

        public PageCollectionUIController(IWin32Window owner, IPageCollectionEditorUI pageCollectionEditorUI)
        {
            _owner = owner;
            _pageCollectionEditorUI = pageCollectionEditorUI;
            // Outside design mode this passes null, because _isDesignMode is still false at this
            // point.
            _pageCollectionEditorUI.SetPageImages(CreatePageImageList());

            _pageCollectionEditorUI.InsertPageBeforeRequested += _pageCollectionEditorUI_InsertPageBeforeRequested;
            _pageCollectionEditorUI.InsertPageAfterRequested += _pageCollectionEditorUI_InsertPageAfterRequested;
            _pageCollectionEditorUI.DeletePageRequested += _pageCollectionEditorUI_DeletePageRequested;
            _pageCollectionEditorUI.PageNameChanged += _pageCollectionEditorUI_PageNameChanged;
            _pageCollectionEditorUI.ViewPageRequested += _pageCollectionEditorUI_ViewPageRequested;
            _pageCollectionEditorUI.PageMoved += _pageCollectionEditorUI_PageMoved;
            _pageCollectionEditorUI.SelectedPageChanged += _pageCollectionEditorUI_SelectedPageChanged;
            _pageCollectionEditorUI.SharePageRequested += _pageCollectionEditorUI_SharePageRequested;
            _pageCollectionEditorUI.EditPageLocalizationRequested += _pageCollectionEditorUI_EditPageLocalizationRequested;

            LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
        }

        public void Dispose()
        {
            _pageCollectionEditorUI.InsertPageBeforeRequested -= _pageCollectionEditorUI_InsertPageBeforeRequested;
            _pageCollectionEditorUI.InsertPageAfterRequested -= _pageCollectionEditorUI_InsertPageAfterRequested;
            _pageCollectionEditorUI.DeletePageRequested -= _pageCollectionEditorUI_DeletePageRequested;
            _pageCollectionEditorUI.PageNameChanged -= _pageCollectionEditorUI_PageNameChanged;
            _pageCollectionEditorUI.ViewPageRequested -= _pageCollectionEditorUI_ViewPageRequested;
            _pageCollectionEditorUI.PageMoved -= _pageCollectionEditorUI_PageMoved;
            _pageCollectionEditorUI.SelectedPageChanged -= _pageCollectionEditorUI_SelectedPageChanged;
            _pageCollectionEditorUI.EditPageLocalizationRequested -= _pageCollectionEditorUI_EditPageLocalizationRequested;

            LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;

            // Goes through the Pages setter, so the collection's events are detached and the
            // editor's lists are emptied before the editor reference is dropped.
            Pages = null;
            _pageCollectionEditorUI = null;
            _owner = null;
        }

        public bool IsDesignMode
        {
            get
            {
                return _isDesignMode;
            }
            // Shows or hides new/delete, rebuilds the image list (null outside design mode) and
            // recomputes which actions are enabled.
            set
            {
                _isDesignMode = value;
                _pageCollectionEditorUI.ShowNewAndDelete(_isDesignMode);
                _pageCollectionEditorUI.SetPageImages(CreatePageImageList());
                SetAllowableCollectionFunctionality();
            }
        }

        public PageCollection Pages {
            // Detaches from the old collection before swapping, then shows the new pages (or empty
            // lists for null) and takes a fresh enumerator for selection tracking.
            set
            {
                if (_pages != null)
                {
                    _pages.PageAdded -= _pages_PageAdded;
                    _pages.PageDeleted -= _pages_PageDeleted;
                    _pages.PageMoved -= _pages_PageMoved;
                    _pages.PageNameChanged -= _pages_PageNameChanged;
                }
                _pages = value;
                ShowPages();
                if (_pages != null)
                {
                    _pageEnumerator = _pages.GetEnumerator();
                    _pages.PageAdded += _pages_PageAdded;
                    _pages.PageDeleted += _pages_PageDeleted;
                    _pages.PageMoved += _pages_PageMoved;
                    _pages.PageNameChanged += _pages_PageNameChanged;
                }
                SetAllowableCollectionFunctionality();
            }
        }

        public Page SelectedPage
        {
            get
            {
                // Maps the editor's selected Guid back to a page; null when no collection is set
                // or the Guid is not found there.
                return GetPage(_pageCollectionEditorUI.SelectedPage);
            }
            set
            {
                _pageCollectionEditorUI.SelectedPage = value.Guid;
            }
        }

        /// <summary>
        /// Call after a page's shared state changes outside this controller, so the shared or plain
        /// icon is recomputed.
        /// </summary>
        public void PageSharingUpdated()
        {
            ShowPages();
        }

        private Page GetPage(Guid pageGuid)
        {
            if (_pages == null)
            {
                return null;
            }
            return _pages.GetPage(pageGuid);
        }

        /// <exception cref="ObjectDisposedException">If _pageCollectionEditorUI is null</exception>
        private void ShowPages()
        {
            // Any NullReferenceException here, typically from a disposed editor, is reported as
            // ObjectDisposedException.
            try
            {
                List<KeyValuePair<Guid, string>> pageNames = new List<KeyValuePair<Guid, string>>();
                List<KeyValuePair<Guid, string>> pageImages = new List<KeyValuePair<Guid, string>>();

                if (_pages != null)
                {
                    foreach (Page page in _pages)
                    {
                        pageNames.Add(new KeyValuePair<Guid, string>(page.Guid, page.Name.ToString()));
                        // Shared pages get the sharing icon, others the plain page icon.
                        pageImages.Add(new KeyValuePair<Guid, string>(page.Guid, page.IsShared ? _sharedPageImageKey : _pageImageKey));
                    }
                }

                _pageCollectionEditorUI.UpdatePageNames(pageNames);
                _pageCollectionEditorUI.UpdatePageImages(pageImages);
                _pageCollectionEditorUI.ShowPageLocalization(LocalizationProvider.AddInAssigned);
            }
            catch (NullReferenceException)
            {
                Trace.WriteLineIf(_pageCollectionEditorUI is null, "NullReferenceException in PageCollectionController.ShowPages() _pageCollectionUI is null");
                Trace.WriteLineIf(_pages is null, "NullReferenceException in PageCollectionController.ShowPages() _pages is null");
                throw new ObjectDisposedException("PageCollectionUIController has been disposed prior to calling ShowPages()");
            }
        }

        private void SetAllowableCollectionFunctionality()
        {
            // Everything but rename needs a collection and design mode; the && chains stop before
            // _pageEnumerator is read when these are missing.
            bool allowed = _pages != null && IsDesignMode;
            // The home page is not counted as deletable, so at least one other page must remain:
            // with a home page and one other page, PageCount 2 is not greater than 2 and delete is
            // off; without a home page, one page gives 1 > 1, also off.
            int deleteLimit = PagesContainsHomePage ? 2 : 1;
            _pageCollectionEditorUI.AllowPageDelete(allowed && _pageEnumerator.Current != null && !(_pageEnumerator.Current is ToolHomePage) && _pages.PageCount > deleteLimit);
            _pageCollectionEditorUI.AllowPageLocalization(allowed && _pageEnumerator.Current != null && LocalizationProvider.AddInAssigned);
            _pageCollectionEditorUI.AllowPageRename(AllowPageRename);
            // No inserting before the home page, which keeps it first; appending after is always
            // allowed in design mode.
            _pageCollectionEditorUI.AllowNewPageBefore(allowed && _pageEnumerator.Current != null && !(_pageEnumerator.Current is ToolHomePage));
            _pageCollectionEditorUI.AllowNewPageAfter(allowed);
        }

        private bool AllowPageRename
        {
            get
            {
                // Plain renaming is off while a localization add-in is assigned; names are then
                // edited through the localization dialog instead.
                return _pages != null && IsDesignMode && _pageEnumerator.Current != null && !LocalizationProvider.AddInAssigned;
            }
        }

        private ImageList CreatePageImageList()
        {
            // Null outside design mode, so the editor shows no page icons.
            if (!_isDesignMode)
            {
                return null;
            }
            return new ImageList { 
                ColorDepth = ColorDepth.Depth32Bit,
                ImageSize = new Size(16, 16),
                Images =
                {
                    { _pageImageKey, Resources.Page },
                    { _sharedPageImageKey, Resources.Sharing }
                }
            };
        }

        private void LocalizationProvider_CurrentCultureChanged(CultureInfo obj)
        {
            ShowPages();
        }

        private void _pages_PageAdded(PageCollection pages, Page page)
        {
            if (pages == _pages)
            {
                ShowPages();
            }
        }

        private void _pages_PageDeleted(PageCollection pages, Page page)
        {
            if (pages == _pages)
            {
                ShowPages();
                // If the deleted page was the enumerator's current page, nothing is selected; the
                // enumerator restarts at the first page, selects it and asks for it to be viewed.
                // The delete limit in SetAllowableCollectionFunctionality keeps at least one page,
                // so MoveNext finds one.
                if (_pageEnumerator.Current == null)
                {
                    _pageEnumerator.Reset();
                    _pageEnumerator.MoveNext();
                    _pageCollectionEditorUI.SelectedPage = _pageEnumerator.Current.Guid;
                    SignalViewPageRequested(_pageEnumerator.Current);
                }
            }
        }

        private void _pages_PageMoved(PageCollection pages, Page page)
        {
            if (pages == _pages)
            {
                ShowPages();
            }
        }

        private void _pages_PageNameChanged(PageCollection pages, Page page)
        {
            if (pages == _pages)
            {
                ShowPages();
            }
        }

        private void _pageCollectionEditorUI_InsertPageBeforeRequested(Guid page)
        {
            if (_pages == null)
            {
                return;
            }
            // With no selection or an empty Guid there is no anchor, so the page is appended at
            // the end instead.
            if (_pageEnumerator.Current == null || page == Guid.Empty)
            {
                _pageCollectionEditorUI_InsertPageAfterRequested(page);
                return;
            }
            Page oldCurrent = _pageEnumerator.Current;
            _pages.InsertNewPageBefore(_pageEnumerator);
            // Restores the anchor page as current, then one step back lands on the newly inserted
            // page, which is shown, selected and, when allowed, opened for renaming.
            _pageEnumerator.Current = oldCurrent;
            _pageEnumerator.MovePrevious();
            SignalViewPageRequested(_pageEnumerator.Current);
            Guid newPageGuid = _pageEnumerator.Current.Guid;
            _pageCollectionEditorUI.SelectedPage = newPageGuid;
            if (AllowPageRename)
            {
                _pageCollectionEditorUI.RenameSelectedPage();
            }
        }

        private void _pageCollectionEditorUI_InsertPageAfterRequested(Guid page)
        {
            if (_pages == null)
            {
                return;
            }
            if (_pageEnumerator.Current == null || page == Guid.Empty)
            {
                // Appending at PageCount puts the new page last; unlike the other branch this does
                // not raise ViewPageRequested.
                Page newPage = _pages.InsertNewPageAt(_pages.PageCount);
                _pageEnumerator.Current = newPage;
            }
            else
            {
                Page oldCurrent = _pageEnumerator.Current;
                _pages.InsertNewPageAfter(_pageEnumerator);
                // Restores the anchor page so MoveNext lands on the page just inserted after it.
                _pageEnumerator.Current = oldCurrent;
                _pageEnumerator.MoveNext();
                SignalViewPageRequested(_pageEnumerator.Current);
            }
            Guid newPageGuid = _pageEnumerator.Current.Guid;
            _pageCollectionEditorUI.SelectedPage = newPageGuid;
            if (AllowPageRename)
            {
                _pageCollectionEditorUI.RenameSelectedPage();
            }
        }

        private void _pageCollectionEditorUI_DeletePageRequested(Guid pageGuid)
        {
            // The page name comes from the Guid, but the deletion acts on the enumerator's current
            // page; the two match while SelectedPageChanged keeps the enumerator in step with the
            // selection.
            DialogResult result = MessageBox.Show(_owner, string.Format("Page \"{0}\" and all of its components will be permanently deleted. Are you sure you want to do this?", GetPage(pageGuid).Name), Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            if (result == DialogResult.No)
            {
                return;
            }
            _pages.DeletePageAt(_pageEnumerator);
        }

        private bool PagesContainsHomePage
        {
            get
            {
                if (_pages == null)
                {
                    return false;
                }
                // Uses its own enumerator, so the shared _pageEnumerator position is left
                // untouched.
                PageCollectionEnumerator enumerator = _pages.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current is ToolHomePage)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private void _pageCollectionEditorUI_PageNameChanged(Guid pageGuid, string newName)
        {
            // Editor renames are stored as a plain LocalizedString built from the typed text.
            _pages.GetPage(pageGuid).Name = new LocalizedString(newName);
        }

        private void _pageCollectionEditorUI_ViewPageRequested(Guid pageGuid)
        {
            SignalViewPageRequested(GetPage(pageGuid));
        }

        private void SignalViewPageRequested(Page page)
        {
            if (ViewPageRequested != null)
            {
                ViewPageRequested(page);
            }
        }

        private void _pageCollectionEditorUI_SharePageRequested(Guid pageGuid)
        {
            if (SharePageRequested != null)
            {
                SharePageRequested(GetPage(pageGuid));
            }
            // Refreshes so the page's icon reflects any sharing change made by the subscribers.
            ShowPages();
        }

        private void _pageCollectionEditorUI_EditPageLocalizationRequested(Guid pageGuid)
        {
            using (var dialog = new EditLocalizedNameDialog("Page Name", GetPage(pageGuid).Name))
            {
                dialog.ShowDialog(_owner);
                // The dialog's LocalizedName is written back whatever the dialog returns.
                GetPage(pageGuid).Name = dialog.LocalizedName;
            }
        }

        private void _pageCollectionEditorUI_PageMoved(Guid pageGuid, int newIndex)
        {
            // Moves the enumerator's current page, which matches pageGuid while the selection is
            // tracked.
            _pages.MovePage(_pageEnumerator, newIndex);
        }

        private void _pageCollectionEditorUI_SelectedPageChanged(Guid pageGuid)
        {
            if (_pageEnumerator == null)
            {
                return;
            }
            _pageEnumerator.Current = GetPage(pageGuid);
            SetAllowableCollectionFunctionality();
            _pageCollectionEditorUI.AllowPageEdit(_pageEnumerator.Current != null && IsDesignMode);
            _pageCollectionEditorUI.AllowPageShare(_pageEnumerator.Current != null && IsDesignMode && !(_pageEnumerator.Current is ToolHomePage));
            // Moving up is off when the previous page is the home page, and moving down is off for
            // the home page itself, so the home page keeps the first place.
            _pageCollectionEditorUI.AllowPageMoveUp(_pageEnumerator.Current != null && _pageEnumerator.PeekPrevious() != null && !(_pageEnumerator.PeekPrevious() is ToolHomePage));
            _pageCollectionEditorUI.AllowPageMoveDown(_pageEnumerator.Current != null && _pageEnumerator.PeekNext() != null && !(_pageEnumerator.Current is ToolHomePage));
            _pageCollectionEditorUI.AllowPreviousPageNavigation(_pageEnumerator.Current != null && _pageEnumerator.PeekPrevious() != null);
            _pageCollectionEditorUI.AllowNextPageNavigation(_pageEnumerator.Current != null && _pageEnumerator.PeekNext() != null);
        }
    }
}
