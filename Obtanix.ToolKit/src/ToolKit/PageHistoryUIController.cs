/*
 * Keeps a PageHistoryToolStrip and an optional history panel in step with the current History.
 * Setting PageHistory moves the History event handlers to the new object, and each of those events
 * leads to RefreshPages. RefreshPages rebuilds the back and forward menus, the button states, the
 * button labels and the open panel. Toolbar and panel requests move the History and raise
 * ViewPageRequested with the target Page. The panel is created on demand and docked into the
 * owner; ShowHistoryRequested and HideHistoryRequested announce when it is added and removed.
 * Dispose detaches the culture handler and clears PageHistory, Pages and the owner.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Navigation;
using System.Globalization;

namespace Obtanix.ToolKit
{
    public class PageHistoryUIController
    {
        private const string DefaultBackwardText = "Back";
        private const string DefaultForwardText = "Forward";
        /// <summary>
        /// Caps each of the back and forward drop-down lists at ten entries; the full history
        /// appears only in the panel.
        /// </summary>
        private const int MaxHistoryMenuItems = 10;

        /// <summary>
        /// Non-null only while the panel is open; AllowEntireHistoryNavigation and RefreshPages
        /// depend on this.
        /// </summary>
        private PageHistorySelectionPanel _pageHistorySelectionPanel;
        private Control _owner;
        private History _history;
        private PageCollection _pages;
        private readonly PageHistoryToolStrip _pageHistorytoolStrip;

        public PageHistoryUIController(
            Control owner,
            PageHistoryToolStrip pageHistoryToolStrip)
        {
            _owner = owner;

            // Page names are rebuilt whenever the culture changes, because item.ToString()
            // supplies each entry's display text.
            LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;

            _pageHistorytoolStrip = pageHistoryToolStrip;
            // All three navigation controls start disabled until a History is assigned and
            // RefreshPages runs.
            _pageHistorytoolStrip.AllowBackwardPageNavigation(false);
            _pageHistorytoolStrip.AllowForwardPageNavigation(false);
            _pageHistorytoolStrip.AllowEntirePageHistoryNavigation(false);
            _pageHistorytoolStrip.BackwardNavigationRequested += _pageHistorytoolStrip_BackwardNavigationRequested;
            _pageHistorytoolStrip.ForwardNavigationRequested += _pageHistorytoolStrip_ForwardNavigationRequested;
            _pageHistorytoolStrip.NavigateToRecentPageRequested += _pageHistorytoolStrip_NavigateToRecentPageRequested;
            _pageHistorytoolStrip.ViewAllHistoryItemsRequested += _pageHistorytoolStrip_ViewAllHistoryItems;
        }

        public void Dispose()
        {
            LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;

            //Dispose of the History and Pages
            this.PageHistory = null;
            // Setting Pages and PageHistory to null unsubscribes from their events through the
            // setters.
            this.Pages = null;
            _owner = null;
        }

        public History PageHistory
        {
            set
            {
                // Handlers come off the old History first, so a replaced History can no longer
                // trigger refreshes.
                if (_history != null)
                {
                    _history.HistoryAdded -= _history_HistoryAdded;
                    _history.HistoryDeleted -= _history_HistoryDeleted;
                    _history.HistoryCleared -= _history_HistoryCleared;
                    _history.HistoryItemNameChanged -= _history_HistoryItemNameChanged;
                }

                _history = value;
                // Runs before subscribing, so a null value still empties the menus and disables
                // the buttons.
                RefreshPages();

                if (_history != null)
                {
                    _history.HistoryAdded += _history_HistoryAdded;
                    _history.HistoryDeleted += _history_HistoryDeleted;
                    _history.HistoryCleared += _history_HistoryCleared;
                    _history.HistoryItemNameChanged += _history_HistoryItemNameChanged;
                }
            }
        }

        public PageCollection Pages
        {
            set
            {
                if (_pages != null)
                {
                    _pages.PageDeleted -= _pages_PageDeleted;
                }

                _pages = value;

                if (_pages != null)
                {
                    _pages.PageDeleted += _pages_PageDeleted;
                }
            }
        }

        public event Action<Page> ViewPageRequested;

        public event Action ShowHistoryRequested;

        public event Action HideHistoryRequested;

        /// <summary>
        /// Builds a fresh list on each read, with one Guid and display-text pair per item in
        /// EntireHistory; it is empty when there is no History.
        /// </summary>
        private List<KeyValuePair<Guid, string>> AllHistoryItems
        {
            get
            {
                var pairs = new List<KeyValuePair<Guid, string>>();

                if (_history != null)
                {
                    foreach (IHistoryItem item in _history.EntireHistory)
                    {
                        pairs.Add(new KeyValuePair<Guid, string>(item.Guid, item.ToString()));
                    }
                }

                return pairs;
            }
        }

        private bool AllowEntireHistoryNavigation
        {
            get
            {
                // The "view all" command stays disabled while the panel is open, so the panel
                // can't be opened twice from the toolbar.
                return AllHistoryItems.Count > 0 && _pageHistorySelectionPanel == null;
            }
        }

        private void RefreshPages()
        {
            var backwardPageNames = new List<KeyValuePair<Guid, string>>();
            var forwardPageNames = new List<KeyValuePair<Guid, string>>();

            if (_history != null)
            {
                // Takes at most the first MaxHistoryMenuItems entries in array order; entry 0 also
                // supplies the button text below.
                for (int i = 0; i < _history.BackwardHistory.Length && i < MaxHistoryMenuItems; i++)
                {
                    IHistoryItem item = _history.BackwardHistory[i];
                    backwardPageNames.Add(new KeyValuePair<Guid, string>(item.Guid, item.ToString()));
                }

                for (int i = 0; i < _history.ForwardHistory.Length && i < MaxHistoryMenuItems; i++)
                {
                    IHistoryItem item = _history.ForwardHistory[i];
                    forwardPageNames.Add(new KeyValuePair<Guid, string>(item.Guid, item.ToString()));
                }
            }

            if (_pageHistorySelectionPanel != null)
            {
                // When the history becomes empty, for example after HistoryCleared, the open panel
                // is closed instead of being shown empty.
                if (AllHistoryItems.Count == 0)
                {
                    CloseHistorySelectionPanel();
                }
                else
                {
                    _pageHistorySelectionPanel.UpdatePageNames(AllHistoryItems);
                }
            }

            _pageHistorytoolStrip.UpdateBackwardPageNames(backwardPageNames);
            _pageHistorytoolStrip.UpdateForwardPageNames(forwardPageNames);
            // Each button is enabled only when its list has at least one entry.
            _pageHistorytoolStrip.AllowBackwardPageNavigation(backwardPageNames.Count > 0);
            _pageHistorytoolStrip.AllowForwardPageNavigation(forwardPageNames.Count > 0);
            _pageHistorytoolStrip.AllowEntirePageHistoryNavigation(AllowEntireHistoryNavigation);

            // If the first backward entry reads "Settings", the label becomes "Back to Settings";
            // with no entries it falls back to "Back".
            _pageHistorytoolStrip.BackwardText = (backwardPageNames.Count > 0) ? ("Back to " + backwardPageNames[0].Value) : DefaultBackwardText;
            _pageHistorytoolStrip.ForwardText = (forwardPageNames.Count > 0) ? ("Forward to " + forwardPageNames[0].Value) : DefaultForwardText;
        }

        void LocalizationProvider_CurrentCultureChanged(CultureInfo obj)
        {
            RefreshPages();
        }

        /// <summary>
        /// A null page or a missing subscriber is silently ignored.
        /// </summary>
        private void SignalViewPageRequested(Page page)
        {
            if (page != null && ViewPageRequested != null)
            {
                ViewPageRequested(page);
            }
        }

        void _pageHistorytoolStrip_BackwardNavigationRequested()
        {
            // ReverseOne's result is cast to PageHistoryItem to reach its Page, so every item in
            // this History must be a PageHistoryItem. RefreshPages then runs to update the
            // buttons.
            SignalViewPageRequested(((PageHistoryItem)_history.ReverseOne()).Page);
            RefreshPages();
        }

        void _pageHistorytoolStrip_ForwardNavigationRequested()
        {
            SignalViewPageRequested(((PageHistoryItem)_history.AdvanceOne()).Page);
            RefreshPages();
        }

        void _pageHistorytoolStrip_NavigateToRecentPageRequested(Guid historyGuid)
        {
            if (_history == null) { return; }

            // The Guid comes from a toolbar menu entry built in RefreshPages.
            var page = ((PageHistoryItem)_history.NavigateToRecentHistoryItem(historyGuid)).Page;
            SignalViewPageRequested(page);
            RefreshPages();
        }

        void _pageHistorytoolStrip_ViewAllHistoryItems()
        {
            // Returns early if the panel is already open, so at most one panel exists.
            if (_pageHistorySelectionPanel != null) { return; }

            _pageHistorySelectionPanel = new PageHistorySelectionPanel();
            _pageHistorySelectionPanel.SelectedPageChanged += _pageHistorySelectionForm_SelectedPageChanged;
            _pageHistorySelectionPanel.CloseRequested += CloseHistorySelectionPanel;
            _pageHistorySelectionPanel.UpdatePageNames(AllHistoryItems);
            // Disabled directly because AllowEntireHistoryNavigation would now also return false,
            // as the panel field is set.
            _pageHistorytoolStrip.AllowEntirePageHistoryNavigation(false);
            _pageHistorySelectionPanel.Dock = DockStyle.Fill;
            // The panel fills the owner through DockStyle.Fill, and CloseHistorySelectionPanel
            // later removes it.
            _owner.Controls.Add(_pageHistorySelectionPanel);

            if(ShowHistoryRequested != null)
            {
                ShowHistoryRequested();
            }

        }

        /// <summary>
        /// Looks the clicked item up with GetHistoryItem, then raises ViewPageRequested for its
        /// Page.
        /// </summary>
        void _pageHistorySelectionForm_SelectedPageChanged(Guid historyGuid)
        {
            var page = ((PageHistoryItem)_history.GetHistoryItem(historyGuid)).Page;
            SignalViewPageRequested(page);
            RefreshPages();
        }

        /// <summary>
        /// Requires an open panel: it removes the panel, disposes it, clears the field and raises
        /// HideHistoryRequested.
        /// </summary>
        private void CloseHistorySelectionPanel()
        {
            _owner.Controls.Remove(_pageHistorySelectionPanel);

            _pageHistorySelectionPanel.Dispose();
            _pageHistorySelectionPanel = null;
            // The field is cleared first, so this re-enables "view all" whenever history items
            // remain.
            _pageHistorytoolStrip.AllowEntirePageHistoryNavigation(AllowEntireHistoryNavigation);

            if(HideHistoryRequested != null)
            {
                HideHistoryRequested();
            }

        }

        void _pages_PageDeleted(PageCollection pages, Page page)
        {
            // Removes every history item whose Page equals the deleted page.
            foreach (PageHistoryItem item in _history.EntireHistory)
            {
                if (item.Page.Equals(page))
                {
                    _history.Remove(item);
                }
            }
        }

        void _history_HistoryAdded(History history, IHistoryItem historyItem)
        {
            // Events from a History other than the current one are ignored.
            if (object.ReferenceEquals(history, _history))
            {
                RefreshPages();
            }
        }

        void _history_HistoryDeleted(History history, IHistoryItem historyItem)
        {
            if (object.ReferenceEquals(history, _history))
            {
                RefreshPages();
            }
        }

        void _history_HistoryCleared(History history, IHistoryItem historyItem)
        {
            if (object.ReferenceEquals(history, _history))
            {
                RefreshPages();
            }
        }

        void _history_HistoryItemNameChanged(History history, IHistoryItem historyItem)
        {
            if (object.ReferenceEquals(history, _history))
            {
                RefreshPages();
            }
        }
    }
}
