using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Back and forward buttons over the page history, each with a drop-down of the recent pages
    /// in that direction, and a button that asks for the whole history. The controller
    /// (PageHistoryUIController) fills the drop-downs and handles the requests.
    /// </summary>
    public class PageHistoryToolStrip : ToolStripEx
    {
        private readonly ToolStripSplitButton _backwardButton;
        private readonly ToolStripSplitButton _forwardButton;
        private readonly ToolStripButton _historyButton;

        public event Action BackwardNavigationRequested;
        public event Action ForwardNavigationRequested;
        public event Action<Guid> NavigateToRecentPageRequested;
        public event Action ViewAllHistoryItemsRequested;

        public PageHistoryToolStrip()
        {
            _backwardButton = new ToolStripSplitButton
            {
                Name = "_backwardButton",
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = Resources.PreviousArrow,
                Text = "Back"
            };
            _backwardButton.ButtonClick += (s, e) => BackwardNavigationRequested?.Invoke();

            _forwardButton = new ToolStripSplitButton
            {
                Name = "_forwardButton",
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = Resources.NextArrow,
                Text = "Forward"
            };
            _forwardButton.ButtonClick += (s, e) => ForwardNavigationRequested?.Invoke();

            _historyButton = new ToolStripButton
            {
                Name = "_historyButton",
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = Resources.Page,
                Text = "Show all page history"
            };
            _historyButton.Click += (s, e) => ViewAllHistoryItemsRequested?.Invoke();

            Items.AddRange(new ToolStripItem[] { _backwardButton, _forwardButton, _historyButton });
        }

        /// <summary>
        /// Text (and tool tip) of the back button, such as "Back to Page 2".
        /// </summary>
        public string BackwardText
        {
            get { return _backwardButton.Text; }
            set { _backwardButton.Text = value; _backwardButton.ToolTipText = value; }
        }

        /// <summary>
        /// Text (and tool tip) of the forward button.
        /// </summary>
        public string ForwardText
        {
            get { return _forwardButton.Text; }
            set { _forwardButton.Text = value; _forwardButton.ToolTipText = value; }
        }

        public void AllowBackwardPageNavigation(bool allowed)
        {
            _backwardButton.Enabled = allowed;
        }

        public void AllowForwardPageNavigation(bool allowed)
        {
            _forwardButton.Enabled = allowed;
        }

        public void AllowEntirePageHistoryNavigation(bool allowed)
        {
            _historyButton.Enabled = allowed;
        }

        /// <summary>
        /// Fills the back button's drop-down, nearest page first; each pair is a history item's
        /// Guid and its name.
        /// </summary>
        public void UpdateBackwardPageNames(List<KeyValuePair<Guid, string>> pageNames)
        {
            FillDropDown(_backwardButton, pageNames);
        }

        public void UpdateForwardPageNames(List<KeyValuePair<Guid, string>> pageNames)
        {
            FillDropDown(_forwardButton, pageNames);
        }

        private void FillDropDown(ToolStripSplitButton button, List<KeyValuePair<Guid, string>> pageNames)
        {
            button.DropDownItems.Clear();
            foreach (KeyValuePair<Guid, string> pageName in pageNames)
            {
                Guid historyGuid = pageName.Key;
                var item = new ToolStripMenuItem(pageName.Value);
                item.Click += (s, e) => NavigateToRecentPageRequested?.Invoke(historyGuid);
                button.DropDownItems.Add(item);
            }
        }
    }
}
