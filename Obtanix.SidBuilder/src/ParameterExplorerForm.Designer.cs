namespace Obtanix.SidBuilder
{
    partial class ParameterExplorerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer _components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._components = new System.ComponentModel.Container();
            this._tabControl1 = new System.Windows.Forms.TabControl();
            this._availParamsTabPage = new System.Windows.Forms.TabPage();
            this._objectFileTreeView = new Obtanix.SidBuilder.DelimitedNameTreeView();
            this._computedParamsTabPage = new System.Windows.Forms.TabPage();
            this._computedItemsTreeView = new Obtanix.SidBuilder.SidSpecDelimitedNameTreeView();
            this._mainMenuStrip = new Obtanix.SidBuilder.MenuStripEx();
            this._fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._findToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._findNextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._tabControl1.SuspendLayout();
            this._availParamsTabPage.SuspendLayout();
            this._computedParamsTabPage.SuspendLayout();
            this._mainMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tabControl1
            // 
            this._tabControl1.Controls.Add(this._availParamsTabPage);
            this._tabControl1.Controls.Add(this._computedParamsTabPage);
            this._tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tabControl1.Location = new System.Drawing.Point(0, 24);
            this._tabControl1.Name = "tabControl1";
            this._tabControl1.SelectedIndex = 0;
            this._tabControl1.Size = new System.Drawing.Size(244, 489);
            this._tabControl1.TabIndex = 2;
            this._tabControl1.SelectedIndexChanged += new System.EventHandler(this.TabControl1_SelectedIndexChanged);
            // 
            // _availParamsTabPage
            // 
            this._availParamsTabPage.Controls.Add(this._objectFileTreeView);
            this._availParamsTabPage.Location = new System.Drawing.Point(4, 22);
            this._availParamsTabPage.Name = "_availParamsTabPage";
            this._availParamsTabPage.Size = new System.Drawing.Size(236, 463);
            this._availParamsTabPage.TabIndex = 0;
            this._availParamsTabPage.Text = "Available Parameters";
            this._availParamsTabPage.UseVisualStyleBackColor = true;
            // 
            // _objectFileTreeView
            // 
            this._objectFileTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._objectFileTreeView.HideSelection = false;
            this._objectFileTreeView.ImageIndex = 0;
            this._objectFileTreeView.Location = new System.Drawing.Point(0, 0);
            this._objectFileTreeView.Name = "_objectFileTreeView";
            this._objectFileTreeView.PathSeparator = ".";
            this._objectFileTreeView.SelectedImageIndex = 0;
            this._objectFileTreeView.Size = new System.Drawing.Size(236, 463);
            this._objectFileTreeView.Sorted = true;
            this._objectFileTreeView.TabIndex = 4;
            this._objectFileTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ObjectFileTreeView_ItemDrag);
            this._objectFileTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ObjectFileTreeView_MouseDown);
            // 
            // _computedParamsTabPage
            // 
            this._computedParamsTabPage.Controls.Add(this._computedItemsTreeView);
            this._computedParamsTabPage.Location = new System.Drawing.Point(4, 22);
            this._computedParamsTabPage.Name = "_computedParamsTabPage";
            this._computedParamsTabPage.Size = new System.Drawing.Size(236, 463);
            this._computedParamsTabPage.TabIndex = 1;
            this._computedParamsTabPage.Text = "Computed";
            this._computedParamsTabPage.UseVisualStyleBackColor = true;
            // 
            // _computedItemsTreeView
            // 
            this._computedItemsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._computedItemsTreeView.HideSelection = false;
            this._computedItemsTreeView.ImageIndex = 0;
            this._computedItemsTreeView.Location = new System.Drawing.Point(0, 0);
            this._computedItemsTreeView.Name = "_computedItemsTreeView";
            this._computedItemsTreeView.PathSeparator = ".";
            this._computedItemsTreeView.SelectedImageIndex = 0;
            this._computedItemsTreeView.Size = new System.Drawing.Size(236, 463);
            this._computedItemsTreeView.Sorted = true;
            this._computedItemsTreeView.TabIndex = 5;
            this._computedItemsTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ComputedItemsTreeView_ItemDrag);
            this._computedItemsTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ComputedItemsTreeView_MouseDown);
            // 
            // _mainMenuStrip
            // 
            this._mainMenuStrip.ClickThrough = true;
            this._mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._fileToolStripMenuItem,
            this._editToolStripMenuItem});
            this._mainMenuStrip.Location = new System.Drawing.Point(0, 0);
            this._mainMenuStrip.Name = "_mainMenuStrip";
            this._mainMenuStrip.Size = new System.Drawing.Size(244, 24);
            this._mainMenuStrip.TabIndex = 3;
            this._mainMenuStrip.Text = "menuStrip1";
            // 
            // _fileToolStripMenuItem
            // 
            this._fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._closeToolStripMenuItem});
            this._fileToolStripMenuItem.Name = "_fileToolStripMenuItem";
            this._fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this._fileToolStripMenuItem.Text = "&File";
            // 
            // _closeToolStripMenuItem
            // 
            this._closeToolStripMenuItem.Name = "_closeToolStripMenuItem";
            this._closeToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
            this._closeToolStripMenuItem.Text = "&Close";
            this._closeToolStripMenuItem.Click += new System.EventHandler(this.FileCloseMenuItem_Click);
            // 
            // _editToolStripMenuItem
            // 
            this._editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._findToolStripMenuItem,
            this._findNextToolStripMenuItem});
            this._editToolStripMenuItem.Name = "_editToolStripMenuItem";
            this._editToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this._editToolStripMenuItem.Text = "&Edit";
            // 
            // _findToolStripMenuItem
            // 
            this._findToolStripMenuItem.Name = "_findToolStripMenuItem";
            this._findToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
            this._findToolStripMenuItem.Text = "&Find";
            this._findToolStripMenuItem.Click += new System.EventHandler(this.EditFindMenuItem_Click);
            // 
            // _findNextToolStripMenuItem
            // 
            this._findNextToolStripMenuItem.Name = "_findNextToolStripMenuItem";
            this._findNextToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
            this._findNextToolStripMenuItem.Text = "Find &Next";
            this._findNextToolStripMenuItem.Click += new System.EventHandler(this.EditFindNextMenuItem_Click);
            // 
            // ParameterExplorerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(244, 513);
            this.Controls.Add(this._tabControl1);
            this.Controls.Add(this._mainMenuStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MainMenuStrip = this._mainMenuStrip;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParameterExplorerForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Parameter Explorer";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AllItemsExplorerForm_Closing);
            this._tabControl1.ResumeLayout(false);
            this._availParamsTabPage.ResumeLayout(false);
            this._computedParamsTabPage.ResumeLayout(false);
            this._mainMenuStrip.ResumeLayout(false);
            this._mainMenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.TabControl _tabControl1;
        private System.Windows.Forms.TabPage _availParamsTabPage;
        private DelimitedNameTreeView _objectFileTreeView;
        private System.Windows.Forms.TabPage _computedParamsTabPage;
        private SidSpecDelimitedNameTreeView _computedItemsTreeView;
        private System.Windows.Forms.ToolStripMenuItem _fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _findToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _findNextToolStripMenuItem;
        private MenuStripEx _mainMenuStrip;
    }
}
