namespace Obtanix.ToolKit
{
    partial class PageHistorySelectionPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._closeButton = new System.Windows.Forms.Button();
            this._imageList = new System.Windows.Forms.ImageList(this.components);
            this._listView = new Obtanix.ToolKit.Tool.DoubleBufferedListview();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this._pagesColorizableGroupPanel = new Obtanix.ToolKit.Tool.ColorizableGroupPanel();
            this.SuspendLayout();
            // 
            // _closeButton
            // 
            this._closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._closeButton.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this._closeButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this._closeButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this._closeButton.FlatAppearance.BorderSize = 0;
            this._closeButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._closeButton.Location = new System.Drawing.Point(190, 11);
            this._closeButton.Name = "_closeButton";
            this._closeButton.Size = new System.Drawing.Size(16, 16);
            this._closeButton.TabIndex = 14;
            this._closeButton.TabStop = false;
            this._closeButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._closeButton.UseVisualStyleBackColor = false;
            this._closeButton.Click += new System.EventHandler(this._closeButton_Click);
            // 
            // _imageList
            // 
            this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this._imageList.ImageSize = new System.Drawing.Size(1, 16);
            this._imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _listView
            // 
            this._listView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this._listView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._listView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this._listView.FullRowSelect = true;
            this._listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._listView.HotTracking = true;
            this._listView.HoverSelection = true;
            this._listView.LabelWrap = false;
            this._listView.Location = new System.Drawing.Point(16, 39);
            this._listView.MultiSelect = false;
            this._listView.Name = "_listView";
            this._listView.OwnerDraw = true;
            this._listView.Size = new System.Drawing.Size(194, 498);
            this._listView.SmallImageList = this._imageList;
            this._listView.TabIndex = 2;
            this._listView.UseCompatibleStateImageBehavior = false;
            this._listView.View = System.Windows.Forms.View.Details;
            this._listView.ClientSizeChanged += new System.EventHandler(this._listView_ClientSizeChanged);
            this._listView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this._listView_DrawItem);
            this._listView.Click += new System.EventHandler(this._listView_Click);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 285;
            // 
            // _pagesColorizableGroupPanel
            // 
            this._pagesColorizableGroupPanel.BackColor = System.Drawing.Color.Transparent;
            this._pagesColorizableGroupPanel.BorderColor = System.Drawing.SystemColors.ActiveCaption;
            this._pagesColorizableGroupPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pagesColorizableGroupPanel.FillColor = System.Drawing.SystemColors.Window;
            this._pagesColorizableGroupPanel.GradientFillHeader = true;
            this._pagesColorizableGroupPanel.HeaderBorderColor = System.Drawing.Color.Transparent;
            this._pagesColorizableGroupPanel.HeaderColor = System.Drawing.SystemColors.ActiveCaption;
            this._pagesColorizableGroupPanel.HeaderText = "Page History";
            this._pagesColorizableGroupPanel.HeaderTextColor = System.Drawing.SystemColors.ActiveCaptionText;
            this._pagesColorizableGroupPanel.HeaderTextFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._pagesColorizableGroupPanel.Location = new System.Drawing.Point(0, 0);
            this._pagesColorizableGroupPanel.Name = "_pagesColorizableGroupPanel";
            this._pagesColorizableGroupPanel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this._pagesColorizableGroupPanel.Size = new System.Drawing.Size(226, 550);
            this._pagesColorizableGroupPanel.TabIndex = 13;
            // 
            // PageHistorySelectionPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._listView);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._pagesColorizableGroupPanel);
            this.MinimumSize = new System.Drawing.Size(160, 0);
            this.Name = "PageHistorySelectionPanel";
            this.Size = new System.Drawing.Size(226, 550);
            this.ResumeLayout(false);

        }

        #endregion

        private Tool.DoubleBufferedListview _listView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private Tool.ColorizableGroupPanel _pagesColorizableGroupPanel;
        private System.Windows.Forms.Button _closeButton;
        private System.Windows.Forms.ImageList _imageList;
    }
}
