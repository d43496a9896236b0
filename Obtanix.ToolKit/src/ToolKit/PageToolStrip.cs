/*
 * Runs a page navigation toolbar: a drop-down of pages between previous/next buttons, plus buttons
 * to insert a page before or after and to delete one. The host fills the drop-down with
 * UpdatePageNames, attaches images with SetPageImages and UpdatePageImages, and enables or hides
 * buttons through the Allow and Show methods. User actions reach the host as events that carry the
 * selected page's Guid. The drop-down's selected item is the only selection state. Navigation
 * changes it, then raises SelectedPageChanged followed by ViewPageRequested.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit
{
    public class PageToolStrip : ToolStripEx, IPageCollectionEditorUI
    {
        #region Events

        /// <summary>
        /// Raised when a page should be inserted before the selected page.
        /// </summary>
        public event Action<Guid> InsertPageBeforeRequested;

        /// <summary>
        /// Raised when a page should be inserted after the selected page.
        /// </summary>
        public event Action<Guid> InsertPageAfterRequested;

        /// <summary>
        /// Raised when the selected page should be deleted.
        /// </summary>
        public event Action<Guid> DeletePageRequested;

        /// <summary>
        /// Raised when the selected page should be viewed.
        /// </summary>
        public event Action<Guid> ViewPageRequested;

        /// <summary>
        /// Raised when the selected page was changed.
        /// </summary>
        public event Action<Guid> SelectedPageChanged;

        /// <summary>
        /// Raised when a page needs to be renamed.
        /// </summary>
        public event PageRenamedHandler PageNameChanged;

        /// <summary>
        /// Raised when a page needs to be moved.
        /// </summary>
        public event PageMovedHandler PageMoved; 

        /// <summary>
        /// Raised when the shared page button is pressed.
        /// </summary>
        public event Action<Guid> SharePageRequested;

        /// <summary>
        /// Raised when the editing page should be opened.
        /// </summary>
        public event Action<Guid> EditPageLocalizationRequested;

        #endregion

        #region Public interface

        /// <summary>
        /// Guid of the page selected in the drop-down, or Guid.Empty when nothing is selected.
        /// </summary>
        public Guid SelectedPage
        {
            get
            {
                if (SelectedPageItem != null)
                    return SelectedPageItem.PageGuid;
                else
                    return Guid.Empty;
            }
            set
            {
                // Clearing the selection with Guid.Empty raises no event, unlike selecting a page.
                if (value == Guid.Empty)
                    _pagesToolStripComboBox.SelectedItem = null;
                else
                {
                    // An unknown Guid makes GetComboBoxItem return null, which leaves nothing
                    // selected. SelectedPageChanged is then still raised, with Guid.Empty.
                    _pagesToolStripComboBox.SelectedItem = GetComboBoxItem(value);
                    SignalPageSelectionChanged();
                }
            }
        }

        #endregion

        #region Class implementation

        public PageToolStrip()
        {
            InitializeComponent();
        }

        ComboBoxItem SelectedPageItem
        {
            get
            {
                // The cast holds because UpdatePageNames only ever adds ComboBoxItem instances.
                if (_pagesToolStripComboBox.SelectedItem == null)
                    return null;
                else
                    return (ComboBoxItem)_pagesToolStripComboBox.SelectedItem;
            }
        }

        /// <summary>
        /// Returns the ComboBoxItem having the given pageGuid
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private ComboBoxItem GetComboBoxItem(Guid value)
        {
            // This is a linear search comparing Guids, because ComboBoxItem does not override
            // equality. If Guids repeat, the first match wins.
            foreach (ComboBoxItem item in _pagesToolStripComboBox.Items)
            {
                if (item.PageGuid == value)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Updates the page list.
        /// </summary>
        /// <param name="pageNames"></param>
        public void UpdatePageNames(List<KeyValuePair<Guid, string>> pageNames)
        {
            // extra space added to the drop down width
            const int xTraSpace = 40;
            
            // The selection is captured before Clear because clearing the items also drops the
            // selected item.
            ComboBoxItem selectedItem = (ComboBoxItem)_pagesToolStripComboBox.SelectedItem;
            _pagesToolStripComboBox.Items.Clear();

            // make sure this signals the change of page
            if (selectedItem != null)
                SignalPageSelectionChanged();

            Graphics graphics = CreateGraphics();
            float maximumStringWidth = 0;
            foreach (KeyValuePair<Guid, string> nameValue in pageNames)
            {
                ComboBoxItem item = new ComboBoxItem(nameValue.Key, nameValue.Value);
                _pagesToolStripComboBox.Items.Add(item);
                if (selectedItem != null)
                {
                    // Restores the previous selection by Guid rather than by object, since every
                    // item is newly built. This raises a second SelectedPageChanged with the
                    // restored Guid.
                    if (nameValue.Key.Equals(selectedItem.PageGuid))
                    {
                        _pagesToolStripComboBox.SelectedItem = item;
                        SignalPageSelectionChanged();
                    }
                }
                // The width is measured from ToString, which returns the page name, in the
                // drop-down's font. Only text counts, so the extra space must also cover any item
                // image.
                maximumStringWidth = Math.Max(maximumStringWidth, graphics.MeasureString(item.ToString(), _pagesToolStripComboBox.Font).Width);
            }
            graphics.Dispose();
            // The float width is truncated, then padded. For example, a widest name of 180.6
            // pixels gives a drop-down width of 180 + 40 = 220. With an empty list the width is
            // just 40.
            _pagesToolStripComboBox.DropDownWidth = (int)maximumStringWidth + xTraSpace;
        }

        /// <summary>
        /// Sets page images onto the toolstrip.
        /// </summary>
        /// <param name="images"></param>
        public void SetPageImages(ImageList images)
        {
            _pagesToolStripComboBox.ImageList = images;
            // Redraws so items already shown pick up the new image list.
            _pagesToolStripComboBox.Invalidate();
        }

        /// <summary>
        /// Sets the pages image keys.
        /// </summary>
        /// <param name="pageImageKeys"></param>
        public void UpdatePageImages(List<KeyValuePair<Guid, string>> pageImageKeys)
        {
            // Each item is checked against every pair. A Guid listed twice takes the last key, and
            // an item with no pair keeps the key it already had. This should follow
            // UpdatePageNames, because the keys are set on the current items only.
            foreach (ComboBoxItem item in _pagesToolStripComboBox.Items)
            {
                foreach (KeyValuePair<Guid, string> imageKeyValue in pageImageKeys)
                {
                    if (imageKeyValue.Key == item.PageGuid)
                        item.ImageKey = imageKeyValue.Value;
                }
            }
        }

        public void RenameSelectedPage()
        {
        }

        public void AllowPageRename(bool allowed)
        {

        }

        public void ShowPageLocalization(bool show)
        {
            
        }

        public void AllowPageLocalization(bool allowed)
        {
        }

        public void AllowPageEdit(bool allowed)
        {
        }

        public void AllowPageShare(bool allowed)
        {
        }

        public void AllowPageDelete(bool allowed)
        {
            _deleteToolStripButton.Enabled = allowed;
        }

        public void AllowNewPageBefore(bool allowed)
        {
            _insertBeforeToolStripButton.Enabled = allowed;
        }

        public void AllowNewPageAfter(bool allowed)
        {
            _insertAfterToolStripButton.Enabled = allowed;
        }

        public void AllowPageMoveUp(bool allowed)
        {
        }

        public void AllowPageMoveDown(bool allowed)
        {
        }

        public void AllowNextPageNavigation(bool allowed)
        {
            _nextToolStripButton.Enabled = allowed;
        }

        public void AllowPreviousPageNavigation(bool allowed)
        {
            _previousToolStripButton.Enabled = allowed;
        }

        /// <summary>
        /// Shows or hides the new and delete buttons.
        /// </summary>
        /// <param name="show"></param>
        public void ShowNewAndDelete(bool show)
        {
            // Only visibility changes here. Enabled state is still set separately by the Allow
            // methods.
            _insertBeforeToolStripButton.Visible = show;
            _insertAfterToolStripButton.Visible = show;
            _deleteToolStripButton.Visible = show;
        }

        public void ProcessKeys(Keys keyData)
        {
            // Keys are ignored while the drop-down has focus, leaving PageUp/PageDown to the
            // drop-down's own handling.
            if (!_pagesToolStripComboBox.Focused)
            {
                // Keys.Prior is PageUp and Keys.Next is PageDown. Both go through the buttons'
                // click handlers, so bounds checks and events match a mouse click.
                if (keyData == (Keys.Prior))
                    _previousToolStripButton.PerformClick();
                else if (keyData == Keys.Next)
                    _nextToolStripButton.PerformClick();
            }
        }

        #endregion

        #region Toolstrip events

        private void _previousToolStripButton_Click(object sender, EventArgs e)
        {
            // Stops at the first page (index 0) and when nothing is selected (index -1).
            if (_pagesToolStripComboBox.SelectedIndex < 1)
                return;
            _pagesToolStripComboBox.SelectedIndex -= 1;
            SignalPageChanged();
        }

        private void _nextToolStripButton_Click(object sender, EventArgs e)
        {
            // Stops at the last page. With an empty list both sides are -1, so nothing happens.
            // With items but no selection, the index goes from -1 to 0, selecting the first page.
            if (_pagesToolStripComboBox.SelectedIndex == _pagesToolStripComboBox.Items.Count - 1)
                return;
            _pagesToolStripComboBox.SelectedIndex += 1;
            SignalPageChanged();
        }

        private void _pagesToolStripComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Signals even when the user closes the list without choosing a different page.
            SignalPageChanged();
        }

        private void SignalPageChanged()
        {
            // Selection is reported before the view request, so subscribers handling
            // ViewPageRequested already know the new page.
            SignalPageSelectionChanged();
            SignalEditPageRequested();
        }

        /// <summary>
        /// Signals subscriber to insert a page before the current selected page
        /// </summary>
        private void _insertBeforeToolStripButton_Click(object sender, EventArgs e)
        {
            // No selection check is made here, so subscribers may receive Guid.Empty.
            if (InsertPageBeforeRequested != null)
                InsertPageBeforeRequested(SelectedPage);
        }

        /// <summary>
        /// Signals subscriber to insert a page after the current selected page
        /// </summary>
        private void _insertAfterToolStripButton_Click(object sender, EventArgs e)
        {
            if (InsertPageAfterRequested != null)
                InsertPageAfterRequested(SelectedPage);
        }

        /// <summary>
        /// Signals subscriber to delete the current selected page.
        /// </summary>
        private void _deleteToolStripButton_Click(object sender, EventArgs e)
        {
            // Unlike the insert buttons, delete does nothing when no page is selected.
            if (SelectedPageItem == null)
                return;
            if (DeletePageRequested != null)
                DeletePageRequested(SelectedPage);
        }

        private void SignalPageSelectionChanged()
        {
            if (SelectedPageChanged != null)
                SelectedPageChanged(SelectedPage);
        }

        private void SignalEditPageRequested()
        {
            if (ViewPageRequested != null)
                ViewPageRequested(SelectedPage);
        }

        #endregion

        #region Dispose & intialization

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._pagesToolStripComboBox = new Obtanix.ToolKit.ImageToolStripComboBox();
            this._previousToolStripButton = new System.Windows.Forms.ToolStripButton();
            this._nextToolStripButton = new System.Windows.Forms.ToolStripButton();
            this._insertBeforeToolStripButton = new System.Windows.Forms.ToolStripButton();
            this._insertAfterToolStripButton = new System.Windows.Forms.ToolStripButton();
            this._deleteToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.SuspendLayout();
            // 
            // _pagesToolStripComboBox
            // 
            this._pagesToolStripComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this._pagesToolStripComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this._pagesToolStripComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._pagesToolStripComboBox.ImageList = null;
            this._pagesToolStripComboBox.MaxDropDownItems = 30;
            this._pagesToolStripComboBox.Name = "_pagesToolStripComboBox";
            this._pagesToolStripComboBox.Size = new System.Drawing.Size(300, 21);
            this._pagesToolStripComboBox.ToolTipText = "Select a page";
            this._pagesToolStripComboBox.DropDownClosed += new System.EventHandler(this._pagesToolStripComboBox_DropDownClosed);
            // 
            // _previousToolStripButton
            // 
            this._previousToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._previousToolStripButton.Image = global::Obtanix.ToolKit.Properties.Resources.PreviousArrow;
            this._previousToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._previousToolStripButton.Name = "_previousToolStripButton";
            this._previousToolStripButton.Size = new System.Drawing.Size(23, 22);
            this._previousToolStripButton.Text = "Previous Page";
            this._previousToolStripButton.ToolTipText = "Previous Page";
            this._previousToolStripButton.Click += new System.EventHandler(this._previousToolStripButton_Click);
            // 
            // _nextToolStripButton
            // 
            this._nextToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._nextToolStripButton.Image = global::Obtanix.ToolKit.Properties.Resources.NextArrow;
            this._nextToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._nextToolStripButton.Name = "_nextToolStripButton";
            this._nextToolStripButton.Size = new System.Drawing.Size(23, 22);
            this._nextToolStripButton.Text = "Next Page";
            this._nextToolStripButton.ToolTipText = "Next Page";
            this._nextToolStripButton.Click += new System.EventHandler(this._nextToolStripButton_Click);
            // 
            // _insertBeforeToolStripButton
            // 
            this._insertBeforeToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._insertBeforeToolStripButton.Image = global::Obtanix.ToolKit.Properties.Resources.InsertPageBefore;
            this._insertBeforeToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._insertBeforeToolStripButton.Name = "_insertBeforeToolStripButton";
            this._insertBeforeToolStripButton.Size = new System.Drawing.Size(23, 20);
            this._insertBeforeToolStripButton.Text = "Insert page before current page";
            this._insertBeforeToolStripButton.ToolTipText = "Insert page before current page";
            this._insertBeforeToolStripButton.Click += new System.EventHandler(this._insertBeforeToolStripButton_Click);
            // 
            // _insertAfterToolStripButton
            // 
            this._insertAfterToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._insertAfterToolStripButton.Image = global::Obtanix.ToolKit.Properties.Resources.InsertPageAfter;
            this._insertAfterToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._insertAfterToolStripButton.Name = "_insertAfterToolStripButton";
            this._insertAfterToolStripButton.Size = new System.Drawing.Size(23, 20);
            this._insertAfterToolStripButton.Text = "Insert page after current page";
            this._insertAfterToolStripButton.ToolTipText = "Insert page after current page";
            this._insertAfterToolStripButton.Click += new System.EventHandler(this._insertAfterToolStripButton_Click);
            // 
            // _deleteToolStripButton
            // 
            this._deleteToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._deleteToolStripButton.Image = global::Obtanix.ToolKit.Properties.Resources.DeletePage;
            this._deleteToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._deleteToolStripButton.Name = "_deleteToolStripButton";
            this._deleteToolStripButton.Size = new System.Drawing.Size(23, 20);
            this._deleteToolStripButton.Text = "Delete current page";
            this._deleteToolStripButton.ToolTipText = "Delete current page";
            this._deleteToolStripButton.Click += new System.EventHandler(this._deleteToolStripButton_Click);
            // 
            // PageToolStrip
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._previousToolStripButton,
            this._nextToolStripButton,
            this._pagesToolStripComboBox,
            this._insertBeforeToolStripButton,
            this._insertAfterToolStripButton,
            this._deleteToolStripButton});
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Holds only ComboBoxItem entries; the casts elsewhere in this class depend on that.
        /// </summary>
        private ImageToolStripComboBox _pagesToolStripComboBox;
        private IContainer components;
        private ToolStripButton _previousToolStripButton;
        private ToolStripButton _nextToolStripButton;
        private ToolStripButton _insertBeforeToolStripButton;
        private ToolStripButton _insertAfterToolStripButton;
        private ToolStripButton _deleteToolStripButton;

        #endregion

        /// <summary>
        /// a combobox item is nothing but a simple way to pass both guid and name into the combo box
        /// </summary>
        private class ComboBoxItem : ImageComboBoxItem
        {
            /// <summary>
            /// Page identity; lookups, selection restore and image assignment all match on this.
            /// </summary>
            Guid _guid;
            String _name;

            /// <summary>
            /// Creates the combo box item.
            /// </summary>
            /// <param name="pageGuid"></param>
            /// <param name="pageName"></param>
            internal ComboBoxItem(Guid pageGuid, String pageName)
            {
                _guid = pageGuid;
                _name = pageName;
            }

            internal Guid PageGuid
            {
                get { return _guid; }
            }

            public override string ToString()
            {
                // The name is what the drop-down displays, and UpdatePageNames also measures it to
                // size the list.
                return _name;
            }

        }
    }
}
