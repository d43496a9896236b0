/*
 * A WinForms control that lists pages in a one-column list view and turns user actions on them
 * into IPageCollectionEditorUI events that carry the page's Guid. Each list item is keyed by the
 * Guid's string form and tagged with the Guid itself, so lookups by key and reads of Tag both lead
 * back to the page. The host pushes state in: UpdatePageNames rebuilds the list, SetPageImages
 * supplies the image list whose keys UpdatePageImages assigns, and the Allow and Show methods
 * enable or show the action links. Selection is the shared state: SelectedPage reads or writes the
 * list view's single selection, and the control re-raises each selection change as
 * SelectedPageChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool {
    public class ToolPageExplorer : UserControl, IPageCollectionEditorUI {
        private IContainer components;
        private ImageLinkLabel _newPageLinkLabel;
        private ListView _pagesListView;
        private ColumnHeader columnHeader3;
        private ImageLinkLabel _deletePageLinkLabel;
        private ImageLinkLabel _movePageDownLinkLabel;
        private ImageLinkLabel _renamePageLinkLabel;
        private Panel _pagePositionPanel;
        private ImageLinkLabel _movePageUpLinkLabel;
        private FlowLayoutPanel flowLayoutPanel1;
        private ImageLinkLabel _editPageLinkLabel;
        private ColorizableGroupPanel _pagesColorizableGroupPanel;
        private ToolTip _toolTip;
        private ImageLinkLabel _sharePageLinkLabel;
        private ImageLinkLabel _localizePageLinkLabel;

        public ToolPageExplorer() {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the first selected item, or null when nothing is selected; MultiSelect is false,
        /// so there is at most one.
        /// </summary>
        private ListViewItem SelectedPageItem {
            get {
                if(_pagesListView.SelectedItems.Count == 0) {
                    return null;
                }

                return _pagesListView.SelectedItems[0];
            }
        }

        private void SignalPageSelectionChanged() {
            SelectedPageChanged?.Invoke(SelectedPage);
        }

        #region IPageCollectionEditorUI Members

        public event Action<Guid> InsertPageBeforeRequested;

        public event Action<Guid> InsertPageAfterRequested;

        public event Action<Guid> DeletePageRequested;

        public event PageRenamedHandler PageNameChanged;

        public event Action<Guid> ViewPageRequested;

        public event Action<Guid> SharePageRequested;

        public event Action<Guid> EditPageLocalizationRequested;

        public event PageMovedHandler PageMoved;

        public event Action<Guid> SelectedPageChanged;

        /// <summary>
        /// Yields Guid.Empty when nothing is selected. Setting Guid.Empty clears the selection, and
        /// a Guid with no matching item is ignored, which leaves the old selection in place.
        /// </summary>
        public Guid SelectedPage {
            get {
                if(SelectedPageItem != null) {
                    return (Guid)SelectedPageItem.Tag;
                }

                return Guid.Empty;
            }
            set {
                if(value == Guid.Empty) {
                    _pagesListView.SelectedItems.Clear();
                    return;
                }

                if(_pagesListView.Items.ContainsKey(value.ToString())) {
                    _pagesListView.Items[value.ToString()].Selected = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list in the given order and keeps the selection when its page is still
        /// present. Example: with B selected and input [A, B, C], clearing drops the selection and
        /// listeners are told Guid.Empty; adding B then reselects it, scrolls it into view and
        /// signals B. If B is absent, listeners end up with Guid.Empty.
        /// </summary>
        public void UpdatePageNames(List<KeyValuePair<Guid, string>> pageNames) {
            var oldSelectedListItem = SelectedPageItem;

            _pagesListView.Items.Clear();

            if(oldSelectedListItem != null) {
                SignalPageSelectionChanged();
            }

            foreach(var namePair in pageNames) {
                // The Guid string key lets SelectedPage and UpdatePageImages find the item; image
                // index 0 is used until an image key is set.
                var newListItem = _pagesListView.Items.Add(namePair.Key.ToString(), namePair.Value, 0);

                newListItem.Tag = namePair.Key;

                if(oldSelectedListItem != null) {
                    if(namePair.Key.Equals(oldSelectedListItem.Tag)) {
                        newListItem.Selected = true;
                        // Scrolls only when the list view reports exactly one selected index that
                        // is valid.
                        if(_pagesListView.SelectedIndices.Count == 1 && _pagesListView.SelectedIndices[0] >= 0)
                            _pagesListView.EnsureVisible(_pagesListView.SelectedIndices[0]);
                        SignalPageSelectionChanged();
                    }
                }
            }

        }

        public void SetPageImages(ImageList images) {
            _pagesListView.SmallImageList = images;
        }

        /// <summary>
        /// Each Guid must already be in the list from UpdatePageNames, because the item is looked
        /// up by its key.
        /// </summary>
        public void UpdatePageImages(List<KeyValuePair<Guid, string>> pageImageKeys) {
            foreach(var imagePair in pageImageKeys) {
                _pagesListView.Items[imagePair.Key.ToString()].ImageKey = imagePair.Value;
            }
        }

        public void RenameSelectedPage() {
            if(SelectedPageItem == null) {
                return;
            }

            SelectedPageItem.BeginEdit();
        }

        public void AllowPageDelete(bool allowed) {
            _deletePageLinkLabel.Enabled = allowed;
        }

        public void AllowPageEdit(bool allowed) {
            _editPageLinkLabel.Enabled = allowed;
        }

        /// <summary>
        /// Only one of the rename and localize links is visible at a time.
        /// </summary>
        public void ShowPageLocalization(bool show) {
            _renamePageLinkLabel.Visible = !show;
            _localizePageLinkLabel.Visible = show;
        }

        /// <summary>
        /// LabelEdit also governs the in-place editing that BeginEdit starts, so turning it off
        /// blocks renaming from every path.
        /// </summary>
        public void AllowPageRename(bool allowed) {
            _pagesListView.LabelEdit = allowed;
            _renamePageLinkLabel.Enabled = allowed;
        }

        public void AllowPageLocalization(bool allowed) {
            _localizePageLinkLabel.Enabled = allowed;
        }

        public void AllowNewPageBefore(bool allowed) {
            //do nothing, we don't have this capability
        }

        public void AllowNewPageAfter(bool allowed) {
            _newPageLinkLabel.Enabled = allowed;
        }

        public void AllowPageMoveUp(bool allowed) {
            _movePageUpLinkLabel.Enabled = allowed;
        }

        public void AllowPageMoveDown(bool allowed) {
            _movePageDownLinkLabel.Enabled = allowed;
        }

        public void AllowNextPageNavigation(bool allowed) {
            //since we don't have previous and next buttons, we can't set their enable
        }

        public void AllowPreviousPageNavigation(bool allowed) {
            //since we don't have previous and next buttons, we can't set their enable
        }

        public void ShowNewAndDelete(bool show) {
            //do nothing, we don't have this capability
        }

        public void AllowPageShare(bool allowed) {
            _sharePageLinkLabel.Enabled = allowed;
        }

        #endregion

        /// <summary>
        /// The new page is requested after the current selection; with no selection the Guid passed
        /// is Guid.Empty.
        /// </summary>
        private void _newPageLinkLabel_LinkClicked(object sender, EventArgs e) {
            InsertPageAfterRequested?.Invoke(SelectedPage);
        }

        private void _deletePageLinkLabel_LinkClicked(object sender, EventArgs e) {
            if(SelectedPageItem == null) {
                return;
            }

            DeletePageRequested?.Invoke(SelectedPage);
        }

        private void _renamePageLinkLabel_LinkClicked(object sender, EventArgs e) {
            if(SelectedPageItem != null) {
                SelectedPageItem.BeginEdit();
            }
        }

        private void _localizePageLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            if(SelectedPageItem != null) {
                EditPageLocalizationRequested(SelectedPage);
            }
        }

        /// <summary>
        /// Reuses the double-click path, so Edit raises ViewPageRequested for the selected page.
        /// </summary>
        private void _editPageLinkLabel_LinkClicked(object sender, EventArgs e) {
            _pagesListView_DoubleClick(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the event even with no selection, in which case the Guid passed is Guid.Empty.
        /// </summary>
        private void _sharePageLinkLabel_LinkClicked(object sender, EventArgs e) {
            if(SharePageRequested != null) {
                SharePageRequested(SelectedPage);
            }
        }

        private void _pagesListView_DoubleClick(object sender, EventArgs e) {
            if(SelectedPageItem != null) {
                ViewPageRequested?.Invoke((Guid)SelectedPageItem.Tag);
            }
        }

        private void _movePageUpLinkLabel_LinkClicked(object sender, EventArgs e) {
            if(SelectedPageItem == null) {
                return;
            }

            if(SelectedPageItem.Index == 0) {
                return; //already top, shouldn't happen because the button should be disabled, but just incase
            }

            MoveSelectedPage(-1);
        }

        private void _movePageDownLinkLabel_LinkClicked(object sender, EventArgs e) {
            if(SelectedPageItem == null) {
                return;
            }

            if(SelectedPageItem.Index == _pagesListView.Items.Count - 1) {
                return; //already bottom, shouldn't happen because the button should be disabled, but just incase
            }

            MoveSelectedPage(1);
        }

        /// <summary>
        /// Removes the selected item and reinserts it at its old index plus increment; callers have
        /// already checked that the target index is in range. Example: with the item at index 2 and
        /// increment -1, the list shrinks on removal and the item goes back in at index 1. It must
        /// be reselected before PageMoved, because SelectedPage reads the selection to report the
        /// page alongside its new index.
        /// </summary>
        private void MoveSelectedPage(int increment) {
            var curIndex = SelectedPageItem.Index;
            var curItem = SelectedPageItem;
            _pagesListView.Items.Remove(curItem);
            _pagesListView.Items.Insert(curIndex + increment, curItem);
            curItem.Selected = true;

            PageMoved?.Invoke(SelectedPage, curItem.Index);
        }

        /// <summary>
        /// An empty or null label cancels the edit, so the item keeps its old text and no event is
        /// raised. Any other label is reported together with the selected page.
        /// </summary>
        private void _pagesListView_AfterLabelEdit(object sender, LabelEditEventArgs e) {
            if(string.IsNullOrEmpty(e.Label)) {
                e.CancelEdit = true;
                return;
            }

            PageNameChanged?.Invoke(SelectedPage, e.Label);
        }

        private void _pagesListView_SelectedIndexChanged(object sender, EventArgs e) {
            SignalPageSelectionChanged();
        }

        private void _pagesListView_Resize(object sender, EventArgs e) {
            // Keeps the single column 2 pixels narrower than the list so that it fills the
            // control's width.
            _pagesListView.Columns[0].Width = _pagesListView.Width - 2;
        }

        /// <summary>
        /// components owns the tooltip, so disposing it also releases the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The move, delete, edit and share links start disabled until the host
        /// enables them. The localize link is wired through LinkClicked, while the other links are
        /// wired through Click.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            this._pagesListView = new ListView();
            this.columnHeader3 = new ColumnHeader();
            this._pagePositionPanel = new Panel();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this._toolTip = new ToolTip(this.components);
            this._movePageDownLinkLabel = new ImageLinkLabel();
            this._movePageUpLinkLabel = new ImageLinkLabel();
            this._newPageLinkLabel = new ImageLinkLabel();
            this._deletePageLinkLabel = new ImageLinkLabel();
            this._renamePageLinkLabel = new ImageLinkLabel();
            this._editPageLinkLabel = new ImageLinkLabel();
            this._sharePageLinkLabel = new ImageLinkLabel();
            this._localizePageLinkLabel = new ImageLinkLabel();
            this._pagesColorizableGroupPanel = new ColorizableGroupPanel();
            this._pagePositionPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _pagesListView
            // 
            this._pagesListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._pagesListView.BorderStyle = BorderStyle.None;
            this._pagesListView.Columns.AddRange(new ColumnHeader[] { this.columnHeader3 });
            this._pagesListView.FullRowSelect = true;
            this._pagesListView.HeaderStyle = ColumnHeaderStyle.None;
            this._pagesListView.HideSelection = false;
            this._pagesListView.LabelEdit = true;
            this._pagesListView.Location = new Point(12, 36);
            this._pagesListView.MultiSelect = false;
            this._pagesListView.Name = "_pagesListView";
            this._pagesListView.Size = new Size(255, 294);
            this._pagesListView.TabIndex = 13;
            this._pagesListView.UseCompatibleStateImageBehavior = false;
            this._pagesListView.View = View.Details;
            this._pagesListView.Resize += new EventHandler(this._pagesListView_Resize);
            this._pagesListView.AfterLabelEdit += new LabelEditEventHandler(this._pagesListView_AfterLabelEdit);
            this._pagesListView.SelectedIndexChanged += new EventHandler(this._pagesListView_SelectedIndexChanged);
            this._pagesListView.DoubleClick += new EventHandler(this._pagesListView_DoubleClick);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Width = 253;
            // 
            // _pagePositionPanel
            // 
            this._pagePositionPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this._pagePositionPanel.BackColor = SystemColors.Window;
            this._pagePositionPanel.Controls.Add(this._movePageDownLinkLabel);
            this._pagePositionPanel.Controls.Add(this._movePageUpLinkLabel);
            this._pagePositionPanel.Location = new Point(269, 36);
            this._pagePositionPanel.Name = "_pagePositionPanel";
            this._pagePositionPanel.Size = new Size(66, 294);
            this._pagePositionPanel.TabIndex = 15;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.BackColor = SystemColors.Window;
            this.flowLayoutPanel1.Controls.Add(this._newPageLinkLabel);
            this.flowLayoutPanel1.Controls.Add(this._deletePageLinkLabel);
            this.flowLayoutPanel1.Controls.Add(this._localizePageLinkLabel);
            this.flowLayoutPanel1.Controls.Add(this._renamePageLinkLabel);
            this.flowLayoutPanel1.Controls.Add(this._editPageLinkLabel);
            this.flowLayoutPanel1.Controls.Add(this._sharePageLinkLabel);
            this.flowLayoutPanel1.Location = new Point(11, 336);
            this.flowLayoutPanel1.MaximumSize = new Size(3000, 45);
            this.flowLayoutPanel1.MinimumSize = new Size(0, 22);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(323, 45);
            this.flowLayoutPanel1.TabIndex = 14;
            // 
            // _movePageDownLinkLabel
            // 
            this._movePageDownLinkLabel.Anchor = AnchorStyles.Left;
            this._movePageDownLinkLabel.AutoSize = true;
            this._movePageDownLinkLabel.Cursor = Cursors.Hand;
            this._movePageDownLinkLabel.Enabled = false;
            this._movePageDownLinkLabel.Image = Resources.MovePageDown;
            this._movePageDownLinkLabel.ImageAlign = ContentAlignment.TopCenter;
            this._movePageDownLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this._movePageDownLinkLabel.Location = new Point(1, 147);
            this._movePageDownLinkLabel.Margin = new Padding(3);
            this._movePageDownLinkLabel.MinimumSize = new Size(0, 16);
            this._movePageDownLinkLabel.Name = "_movePageDownLinkLabel";
            this._movePageDownLinkLabel.Padding = new Padding(0, 20, 0, 0);
            this._movePageDownLinkLabel.Size = new Size(65, 33);
            this._movePageDownLinkLabel.TabIndex = 8;
            this._movePageDownLinkLabel.TabStop = true;
            this._movePageDownLinkLabel.Text = "Move Down";
            this._movePageDownLinkLabel.TextAlign = ContentAlignment.BottomCenter;
            this._toolTip.SetToolTip(this._movePageDownLinkLabel, "Move selected page down");
            this._movePageDownLinkLabel.VisitedLinkColor = Color.Blue;
            this._movePageDownLinkLabel.Click += new EventHandler(this._movePageDownLinkLabel_LinkClicked);
            // 
            // _movePageUpLinkLabel
            // 
            this._movePageUpLinkLabel.Anchor = AnchorStyles.Left;
            this._movePageUpLinkLabel.AutoSize = true;
            this._movePageUpLinkLabel.Cursor = Cursors.Hand;
            this._movePageUpLinkLabel.Enabled = false;
            this._movePageUpLinkLabel.Image = Resources.MovePageUp;
            this._movePageUpLinkLabel.ImageAlign = ContentAlignment.TopCenter;
            this._movePageUpLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this._movePageUpLinkLabel.Location = new Point(9, 109);
            this._movePageUpLinkLabel.Margin = new Padding(3);
            this._movePageUpLinkLabel.MinimumSize = new Size(0, 16);
            this._movePageUpLinkLabel.Name = "_movePageUpLinkLabel";
            this._movePageUpLinkLabel.Padding = new Padding(0, 20, 0, 0);
            this._movePageUpLinkLabel.Size = new Size(49, 33);
            this._movePageUpLinkLabel.TabIndex = 7;
            this._movePageUpLinkLabel.TabStop = true;
            this._movePageUpLinkLabel.Text = "Move up";
            this._movePageUpLinkLabel.TextAlign = ContentAlignment.BottomCenter;
            this._toolTip.SetToolTip(this._movePageUpLinkLabel, "Move selected page up");
            this._movePageUpLinkLabel.VisitedLinkColor = Color.Blue;
            this._movePageUpLinkLabel.Click += new EventHandler(this._movePageUpLinkLabel_LinkClicked);
            // 
            // _newPageLinkLabel
            // 
            this._newPageLinkLabel.AutoSize = true;
            this._newPageLinkLabel.Cursor = Cursors.Hand;
            this._newPageLinkLabel.Image = Resources.AddPage;
            this._newPageLinkLabel.ImageAlign = ContentAlignment.MiddleLeft;
            this._newPageLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this._newPageLinkLabel.Location = new Point(3, 3);
            this._newPageLinkLabel.Margin = new Padding(3);
            this._newPageLinkLabel.MinimumSize = new Size(0, 16);
            this._newPageLinkLabel.Name = "_newPageLinkLabel";
            this._newPageLinkLabel.Padding = new Padding(20, 0, 0, 0);
            this._newPageLinkLabel.Size = new Size(58, 16);
            this._newPageLinkLabel.TabIndex = 2;
            this._newPageLinkLabel.TabStop = true;
            this._newPageLinkLabel.Text = "New...";
            this._newPageLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
            this._toolTip.SetToolTip(this._newPageLinkLabel, "Add new page");
            this._newPageLinkLabel.VisitedLinkColor = Color.Blue;
            this._newPageLinkLabel.Click += new EventHandler(this._newPageLinkLabel_LinkClicked);
            // 
            // _deletePageLinkLabel
            // 
            this._deletePageLinkLabel.AutoSize = true;
            this._deletePageLinkLabel.Cursor = Cursors.Hand;
            this._deletePageLinkLabel.Enabled = false;
            this._deletePageLinkLabel.Image = Resources.DeletePage;
            this._deletePageLinkLabel.ImageAlign = ContentAlignment.MiddleLeft;
            this._deletePageLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this._deletePageLinkLabel.Location = new Point(67, 3);
            this._deletePageLinkLabel.Margin = new Padding(3);
            this._deletePageLinkLabel.MinimumSize = new Size(0, 16);
            this._deletePageLinkLabel.Name = "_deletePageLinkLabel";
            this._deletePageLinkLabel.Padding = new Padding(20, 0, 0, 0);
            this._deletePageLinkLabel.Size = new Size(67, 16);
            this._deletePageLinkLabel.TabIndex = 5;
            this._deletePageLinkLabel.TabStop = true;
            this._deletePageLinkLabel.Text = "Delete...";
            this._deletePageLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
            this._toolTip.SetToolTip(this._deletePageLinkLabel, "Remove selected page");
            this._deletePageLinkLabel.VisitedLinkColor = Color.Blue;
            this._deletePageLinkLabel.Click += new EventHandler(this._deletePageLinkLabel_LinkClicked);
            // 
            // _renamePageLinkLabel
            // 
            this._renamePageLinkLabel.AutoSize = true;
            this._renamePageLinkLabel.Cursor = Cursors.Hand;
            this._renamePageLinkLabel.Image = Resources.Rename;
            this._renamePageLinkLabel.ImageAlign = ContentAlignment.MiddleLeft;
            this._renamePageLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this._renamePageLinkLabel.Location = new Point(221, 3);
            this._renamePageLinkLabel.Margin = new Padding(3);
            this._renamePageLinkLabel.MinimumSize = new Size(0, 16);
            this._renamePageLinkLabel.Name = "_renamePageLinkLabel";
            this._renamePageLinkLabel.Padding = new Padding(20, 0, 0, 0);
            this._renamePageLinkLabel.Size = new Size(76, 16);
            this._renamePageLinkLabel.TabIndex = 3;
            this._renamePageLinkLabel.TabStop = true;
            this._renamePageLinkLabel.Text = "Rename...";
            this._renamePageLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
            this._toolTip.SetToolTip(this._renamePageLinkLabel, "Rename selected page");
            this._renamePageLinkLabel.VisitedLinkColor = Color.Blue;
            this._renamePageLinkLabel.Click += new EventHandler(this._renamePageLinkLabel_LinkClicked);
            // 
            // _editPageLinkLabel
            // 
            this._editPageLinkLabel.AutoSize = true;
            this._editPageLinkLabel.Cursor = Cursors.Hand;
            this._editPageLinkLabel.Enabled = false;
            this._editPageLinkLabel.Image = Resources.Edit;
            this._editPageLinkLabel.ImageAlign = ContentAlignment.MiddleLeft;
            this._editPageLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this._editPageLinkLabel.Location = new Point(3, 25);
            this._editPageLinkLabel.Margin = new Padding(3);
            this._editPageLinkLabel.MinimumSize = new Size(0, 16);
            this._editPageLinkLabel.Name = "_editPageLinkLabel";
            this._editPageLinkLabel.Padding = new Padding(20, 0, 0, 0);
            this._editPageLinkLabel.Size = new Size(54, 16);
            this._editPageLinkLabel.TabIndex = 6;
            this._editPageLinkLabel.TabStop = true;
            this._editPageLinkLabel.Text = "Edit...";
            this._editPageLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
            this._toolTip.SetToolTip(this._editPageLinkLabel, "Edit selected page");
            this._editPageLinkLabel.VisitedLinkColor = Color.Blue;
            this._editPageLinkLabel.Click += new EventHandler(this._editPageLinkLabel_LinkClicked);
            // 
            // _sharePageLinkLabel
            // 
            this._sharePageLinkLabel.AutoSize = true;
            this._sharePageLinkLabel.Cursor = Cursors.Hand;
            this._sharePageLinkLabel.Enabled = false;
            this._sharePageLinkLabel.Image = Resources.Sharing;
            this._sharePageLinkLabel.ImageAlign = ContentAlignment.MiddleLeft;
            this._sharePageLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this._sharePageLinkLabel.Location = new Point(63, 25);
            this._sharePageLinkLabel.Margin = new Padding(3);
            this._sharePageLinkLabel.MinimumSize = new Size(0, 16);
            this._sharePageLinkLabel.Name = "_sharePageLinkLabel";
            this._sharePageLinkLabel.Padding = new Padding(20, 0, 0, 0);
            this._sharePageLinkLabel.Size = new Size(72, 16);
            this._sharePageLinkLabel.TabIndex = 7;
            this._sharePageLinkLabel.TabStop = true;
            this._sharePageLinkLabel.Text = "Sharing...";
            this._sharePageLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
            this._toolTip.SetToolTip(this._sharePageLinkLabel, "Share selected page with other views");
            this._sharePageLinkLabel.VisitedLinkColor = Color.Blue;
            this._sharePageLinkLabel.Click += new EventHandler(this._sharePageLinkLabel_LinkClicked);
            // 
            // _localizePageLinkLabel
            // 
            this._localizePageLinkLabel.AutoSize = true;
            this._localizePageLinkLabel.Cursor = Cursors.Hand;
            this._localizePageLinkLabel.Image = Resources.Rename;
            this._localizePageLinkLabel.ImageAlign = ContentAlignment.MiddleLeft;
            this._localizePageLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this._localizePageLinkLabel.Location = new Point(140, 3);
            this._localizePageLinkLabel.Margin = new Padding(3);
            this._localizePageLinkLabel.MinimumSize = new Size(0, 16);
            this._localizePageLinkLabel.Name = "_localizePageLinkLabel";
            this._localizePageLinkLabel.Padding = new Padding(20, 0, 0, 0);
            this._localizePageLinkLabel.Size = new Size(75, 16);
            this._localizePageLinkLabel.TabIndex = 8;
            this._localizePageLinkLabel.TabStop = true;
            this._localizePageLinkLabel.Text = "Localize...";
            this._localizePageLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
            this._toolTip.SetToolTip(this._localizePageLinkLabel, "Rename selected page");
            this._localizePageLinkLabel.VisitedLinkColor = Color.Blue;
            this._localizePageLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this._localizePageLinkLabel_LinkClicked);
            // 
            // _pagesColorizableGroupPanel
            // 
            this._pagesColorizableGroupPanel.BorderColor = SystemColors.ActiveCaption;
            this._pagesColorizableGroupPanel.Dock = DockStyle.Fill;
            this._pagesColorizableGroupPanel.FillColor = SystemColors.Window;
            this._pagesColorizableGroupPanel.GradientFillHeader = true;
            this._pagesColorizableGroupPanel.HeaderBorderColor = Color.Transparent;
            this._pagesColorizableGroupPanel.HeaderColor = SystemColors.ActiveCaption;
            this._pagesColorizableGroupPanel.HeaderText = "Pages";
            this._pagesColorizableGroupPanel.HeaderTextColor = SystemColors.ActiveCaptionText;
            this._pagesColorizableGroupPanel.HeaderTextFont = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this._pagesColorizableGroupPanel.Location = new Point(0, 0);
            this._pagesColorizableGroupPanel.Name = "_pagesColorizableGroupPanel";
            this._pagesColorizableGroupPanel.Size = new Size(344, 393);
            this._pagesColorizableGroupPanel.TabIndex = 12;
            // 
            // ToolPageExplorer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._pagesListView);
            this.Controls.Add(this._pagePositionPanel);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this._pagesColorizableGroupPanel);
            this.Name = "ToolPageExplorer";
            this.Size = new Size(344, 393);
            this._pagePositionPanel.ResumeLayout(false);
            this._pagePositionPanel.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
