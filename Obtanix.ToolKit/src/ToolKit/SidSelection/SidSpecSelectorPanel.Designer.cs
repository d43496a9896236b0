namespace Obtanix.ToolKit.SidSelection
{
    partial class SidSpecSelectorPanel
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
            this._sidLocationsButton = new System.Windows.Forms.Button();
            this._listView = new System.Windows.Forms.ListView();
            this._specNameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.panel1 = new System.Windows.Forms.Panel();
            this._msgLabel = new System.Windows.Forms.Label();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this._backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _sidLocationsButton
            // 
            this._sidLocationsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._sidLocationsButton.Location = new System.Drawing.Point(5, 10);
            this._sidLocationsButton.Name = "_sidLocationsButton";
            this._sidLocationsButton.Size = new System.Drawing.Size(122, 23);
            this._sidLocationsButton.TabIndex = 2;
            this._sidLocationsButton.Text = "&SID File Locations...";
            this._sidLocationsButton.Click += new System.EventHandler(this._sidLocationsButton_Click);
            // 
            // _listView
            // 
            this._listView.AllowColumnReorder = true;
            this._listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._specNameColumnHeader,
            this.columnHeader1});
            this._listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._listView.FullRowSelect = true;
            this._listView.HideSelection = false;
            this._listView.Location = new System.Drawing.Point(0, 50);
            this._listView.MultiSelect = false;
            this._listView.Name = "_listView";
            this._listView.Size = new System.Drawing.Size(648, 283);
            this._listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this._listView.TabIndex = 8;
            this._listView.UseCompatibleStateImageBehavior = false;
            this._listView.View = System.Windows.Forms.View.Details;
            this._listView.SelectedIndexChanged += new System.EventHandler(this._listView_SelectedIndexChanged);
            this._listView.DoubleClick += new System.EventHandler(this._listView_DoubleClick);
            // 
            // _specNameColumnHeader
            // 
            this._specNameColumnHeader.Text = "Specification Name";
            this._specNameColumnHeader.Width = 265;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this._sidLocationsButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 333);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(648, 38);
            this.panel1.TabIndex = 10;
            // 
            // _msgLabel
            // 
            this._msgLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this._msgLabel.Location = new System.Drawing.Point(0, 0);
            this._msgLabel.Name = "_msgLabel";
            this._msgLabel.Size = new System.Drawing.Size(648, 50);
            this._msgLabel.TabIndex = 9;
            this._msgLabel.Text = "Select an application Service Interface Definition (SID) Specification to associate with your tool.";
            this._msgLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Description";
            this.columnHeader1.Width = 303;
            // 
            // _backgroundWorker
            // 
            this._backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this._backgroundWorker_DoWork);
            this._backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this._backgroundWorker_RunWorkerCompleted);
            // 
            // SidSpecSelectorPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._listView);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this._msgLabel);
            this.Name = "SidSpecSelectorPanel";
            this.Size = new System.Drawing.Size(648, 371);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button _sidLocationsButton;
        private System.Windows.Forms.ListView _listView;
        private System.Windows.Forms.ColumnHeader _specNameColumnHeader;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label _msgLabel;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.ComponentModel.BackgroundWorker _backgroundWorker;
    }
}
