/*
 * A menu strip that holds an ordered list of page Guids and a selected index, with View menu
 * previous/next items and Edit menu insert-before, insert-after and delete items. Clicking an item
 * changes nothing in the pages; it raises an event with the selected page's Guid for the host to
 * handle, and previous/next also move the index. The host replaces the list through
 * UpdatePageNames and enables or shows items through the Allow and Show methods.
 */
namespace Obtanix.ToolKit {

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class PageMenuStrip : MenuStripEx, IPageCollectionEditorUI {

		public event Action<Guid> InsertPageBeforeRequested;

		public event Action<Guid> InsertPageAfterRequested;

		public event Action<Guid> DeletePageRequested;

		public event Action<Guid> ViewPageRequested;

		public event Action<Guid> SelectedPageChanged;

		public event PageRenamedHandler PageNameChanged;

		public event PageMovedHandler PageMoved;

		public event Action<Guid> SharePageRequested;

		public event Action<Guid> EditPageLocalizationRequested;

		public PageMenuStrip() {
			this.InitializeComponent();
		}

		private void SignalPageSelectionChanged() {
			if (SelectedPageChanged != null) {
				SelectedPageChanged(this.SelectedPage);
			}
		}

		private void SignalEditPageRequested() {
			if (ViewPageRequested != null) {
				ViewPageRequested(this.SelectedPage);
			}
		}

		private List<Guid> _pageGuids = new List<Guid>();
		/// <summary>
		/// -1 means no selection, and SelectedPage then returns Guid.Empty.
		/// </summary>
		private int _selectedPageIndex = -1;

		public Guid SelectedPage {
			get {
				if (_selectedPageIndex < 0) {
					return Guid.Empty;
				}
				return this._pageGuids[_selectedPageIndex];
			}
			// IndexOf gives -1 for a Guid not in the list, so setting an unknown Guid clears the
			// selection. The event fires only when the index changes: with [A,B] and A selected,
			// setting B fires once, and setting B again does nothing.
			set {
				if (this._selectedPageIndex != this._pageGuids.IndexOf(value)) {
					this._selectedPageIndex = this._pageGuids.IndexOf(value);
					this.SignalPageSelectionChanged();
				}
			}
		}

		/// <summary>
		/// Only the keys are kept, and the names are ignored. If the old selection is still in the
		/// list, its index is remapped with no event: B at index 1, new list [B,C], index becomes
		/// 0. If it is gone, the index drops to -1 and SelectedPageChanged fires.
		/// </summary>
		public void UpdatePageNames(List<KeyValuePair<Guid, string>> pageNames) {
			var selectedPageGuid = this.SelectedPage;
			this._pageGuids = new List<Guid>();
			foreach (var pageGuid in pageNames) {
				this._pageGuids.Add(pageGuid.Key);
			}
			if (!this._pageGuids.Contains(selectedPageGuid)) {
				this._selectedPageIndex = -1;
				this.SignalPageSelectionChanged();
				return;
			}
			this._selectedPageIndex = this._pageGuids.IndexOf(selectedPageGuid);
		}

		public void SetPageImages(ImageList images) {

		}

		public void UpdatePageImages(List<KeyValuePair<Guid, string>> pageImageKeys) {
		}

		public void RenameSelectedPage() {

		}

		public void AllowPageLocalization(bool allowed) {
		}

		public void AllowPageRename(bool allowed) {

		}

		public void ShowPageLocalization(bool show) {

		}

		public void AllowPageEdit(bool allowed) {

		}

		public void AllowPageShare(bool allowed) {

		}

		public void AllowPageDelete(bool allowed) {
			this._deleteToolStripMenuItem.Enabled = allowed;
		}

		public void AllowNewPageBefore(bool allowed) {
			this._insertBeforeToolStripMenuItem.Enabled = allowed;
		}

		public void AllowNewPageAfter(bool allowed) {
			this._insertAfterToolStripMenuItem.Enabled = allowed;
		}

		public void AllowPageMoveUp(bool allowed) {

		}

		public void AllowPageMoveDown(bool allowed) {

		}

		public void AllowNextPageNavigation(bool allowed) {
			this._nextToolStripMenuItem.Enabled = allowed;
		}

		public void AllowPreviousPageNavigation(bool allowed) {
			this._previousToolStripMenuItem.Enabled = allowed;
		}

		/// <summary>
		/// Hides the separator together with the three Edit items.
		/// </summary>
		public void ShowNewAndDelete(bool show) {
			this._insertBeforeToolStripMenuItem.Visible = show;
			this._insertAfterToolStripMenuItem.Visible = show;
			this._deleteToolStripMenuItem.Visible = show;
			this._toolStripSeparator.Visible = show;
		}

		private void _previousToolStripMenuItem_Click(object sender, EventArgs e) {
			// A value below 1 covers both no selection (-1) and the first page (0). The selection
			// event fires before the view request.
			if (_selectedPageIndex < 1) return;
			this._selectedPageIndex--;
			this.SignalPageSelectionChanged();
			this.SignalEditPageRequested();
		}

		private void _nextToolStripMenuItem_Click(object sender, EventArgs e) {
			// With no selection and three pages, -1 moves to 0 and selects the first page. With an
			// empty list, Count-1 is -1, which equals the index, so nothing happens.
			if (this._selectedPageIndex == this._pageGuids.Count - 1) return;
			this._selectedPageIndex++;
			this.SignalPageSelectionChanged();
			this.SignalEditPageRequested();
		}

		private void _insertBeforeToolStripMenuItem_Click(object sender, EventArgs e) {
			if (this.InsertPageBeforeRequested != null) {
				// With nothing selected this passes Guid.Empty, whereas delete returns early in
				// that case.
				this.InsertPageBeforeRequested(this.SelectedPage);
			}
		}

		private void _insertAfterToolStripMenuItem_Click(object sender, EventArgs e) {
			if (this.InsertPageAfterRequested != null) {
				this.InsertPageAfterRequested(this.SelectedPage);
			}
		}

		private void _deleteToolStripMenuItem_Click(object sender, EventArgs e) {
			if (this._selectedPageIndex == -1) return;
			if (this.DeletePageRequested == null) return;
			this.DeletePageRequested(this.SelectedPage);
		}

		protected override void Dispose(bool disposing) {
			// The designer container is released only on an explicit dispose.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// View and Edit use MatchOnly, and Previous/Next use Insert at indexes 0 and 1, so a
		/// ToolStrip merge places them inside same-named menus of the target strip.
		/// </summary>
		private void InitializeComponent() {
			this._viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._previousToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._nextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
			this._insertBeforeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._insertAfterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SuspendLayout();
			// _viewToolStripMenuItem
			this._viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._previousToolStripMenuItem,
            this._nextToolStripMenuItem});
			this._viewToolStripMenuItem.MergeAction = System.Windows.Forms.MergeAction.MatchOnly;
			this._viewToolStripMenuItem.Name = "_viewToolStripMenuItem";
			this._viewToolStripMenuItem.Size = new System.Drawing.Size(41, 20);
			this._viewToolStripMenuItem.Text = "&View";
			// _previousToolStripMenuItem
			this._previousToolStripMenuItem.Image = global::Obtanix.ToolKit.Properties.Resources.PreviousArrow;
			this._previousToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._previousToolStripMenuItem.MergeAction = System.Windows.Forms.MergeAction.Insert;
			this._previousToolStripMenuItem.MergeIndex = 0;
			this._previousToolStripMenuItem.Name = "_previousToolStripMenuItem";
			this._previousToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this._previousToolStripMenuItem.Text = "&Previous Page";
			this._previousToolStripMenuItem.Click += new System.EventHandler(this._previousToolStripMenuItem_Click);
			// _nextToolStripMenuItem
			this._nextToolStripMenuItem.Image = global::Obtanix.ToolKit.Properties.Resources.NextArrow;
			this._nextToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._nextToolStripMenuItem.MergeAction = System.Windows.Forms.MergeAction.Insert;
			this._nextToolStripMenuItem.MergeIndex = 1;
			this._nextToolStripMenuItem.Name = "_nextToolStripMenuItem";
			this._nextToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this._nextToolStripMenuItem.Text = "&Next Page";
			this._nextToolStripMenuItem.Click += new System.EventHandler(this._nextToolStripMenuItem_Click);
			// _editToolStripMenuItem
			this._editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._toolStripSeparator,
            this._insertBeforeToolStripMenuItem,
            this._insertAfterToolStripMenuItem,
            this._deleteToolStripMenuItem});
			this._editToolStripMenuItem.MergeAction = System.Windows.Forms.MergeAction.MatchOnly;
			this._editToolStripMenuItem.MergeIndex = 1;
			this._editToolStripMenuItem.Name = "_editToolStripMenuItem";
			this._editToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this._editToolStripMenuItem.Text = "&Edit";
			// _toolStripSeparator
			this._toolStripSeparator.Name = "toolStripSeparator2";
			this._toolStripSeparator.Size = new System.Drawing.Size(180, 6);
			// _insertBeforeToolStripMenuItem
			this._insertBeforeToolStripMenuItem.Image = global::Obtanix.ToolKit.Properties.Resources.InsertPageBefore;
			this._insertBeforeToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._insertBeforeToolStripMenuItem.Name = "_insertBeforeToolStripMenuItem";
			this._insertBeforeToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
			this._insertBeforeToolStripMenuItem.Text = "Insert Page &Before";
			this._insertBeforeToolStripMenuItem.Click += new System.EventHandler(this._insertBeforeToolStripMenuItem_Click);
			// _insertAfterToolStripMenuItem
			this._insertAfterToolStripMenuItem.Image = global::Obtanix.ToolKit.Properties.Resources.InsertPageAfter;
			this._insertAfterToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._insertAfterToolStripMenuItem.Name = "_insertAfterToolStripMenuItem";
			this._insertAfterToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
			this._insertAfterToolStripMenuItem.Text = "Insert Page &After";
			this._insertAfterToolStripMenuItem.Click += new System.EventHandler(this._insertAfterToolStripMenuItem_Click);
			// _deleteToolStripMenuItem
			this._deleteToolStripMenuItem.Image = global::Obtanix.ToolKit.Properties.Resources.DeletePage;
			this._deleteToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._deleteToolStripMenuItem.Name = "_deleteToolStripMenuItem";
			this._deleteToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
			this._deleteToolStripMenuItem.Text = "D&elete Current Page";
			this._deleteToolStripMenuItem.Click += new System.EventHandler(this._deleteToolStripMenuItem_Click);
			this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._viewToolStripMenuItem,
            this._editToolStripMenuItem});
			this.ResumeLayout(false);

		}

		private IContainer components = null;
		private ToolStripMenuItem _viewToolStripMenuItem;
		private ToolStripMenuItem _previousToolStripMenuItem;
		private ToolStripMenuItem _nextToolStripMenuItem;
		private ToolStripMenuItem _editToolStripMenuItem;
		private ToolStripMenuItem _insertBeforeToolStripMenuItem;
		private ToolStripMenuItem _insertAfterToolStripMenuItem;
		private ToolStripMenuItem _deleteToolStripMenuItem;
		private ToolStripSeparator _toolStripSeparator;	
		#endregion
	}
}
