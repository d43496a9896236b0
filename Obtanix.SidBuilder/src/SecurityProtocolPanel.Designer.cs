namespace Obtanix.SidBuilder
{
    partial class SecurityProtocolPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( !IsDisposed &  disposing )
            {
                if(_components != null)
                {
                    _components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._northPanel = new System.Windows.Forms.Panel();
            this._headerLabel = new System.Windows.Forms.Label();
            this._centerPanel = new System.Windows.Forms.Panel();
            this._securityLevelsGroupBox = new System.Windows.Forms.GroupBox();
            this._propertiesLabel = new System.Windows.Forms.Label();
            this._levelsIdLabel = new System.Windows.Forms.Label();
            this._downButton = new System.Windows.Forms.Button();
            this._upButton = new System.Windows.Forms.Button();
            this._securityLevelsListBox = new System.Windows.Forms.ListBox();
            this._removeButton = new System.Windows.Forms.Button();
            this._addButton = new System.Windows.Forms.Button();
            this._levelPropertyGrid = new System.Windows.Forms.PropertyGrid();
            
            this._northPanel.SuspendLayout();
            this._centerPanel.SuspendLayout();
            this._securityLevelsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _northPanel
            // 
            this._northPanel.Controls.Add(this._headerLabel);
            this._northPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._northPanel.Location = new System.Drawing.Point(0, 0);
            this._northPanel.Name = "_northPanel";
            this._northPanel.Size = new System.Drawing.Size(500, 25);
            this._northPanel.TabIndex = 18;
            // 
            // _headerLabel
            // 
            this._headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            this._headerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._headerLabel.ForeColor = System.Drawing.SystemColors.Window;
            this._headerLabel.Location = new System.Drawing.Point(0, 0);
            this._headerLabel.Name = "_headerLabel";
            this._headerLabel.Size = new System.Drawing.Size(500, 25);
            this._headerLabel.TabIndex = 17;
            this._headerLabel.Text = "Security";
            // 
            // _centerPanel
            // 
            this._centerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._centerPanel.Controls.Add(this._securityLevelsGroupBox);
            this._centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._centerPanel.Location = new System.Drawing.Point(0, 25);
            this._centerPanel.Name = "_centerPanel";
            this._centerPanel.Size = new System.Drawing.Size(500, 375);
            this._centerPanel.TabIndex = 21;
            // 
            // _securityLevelsGroupBox
            // 
            this._securityLevelsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._securityLevelsGroupBox.Controls.Add(this._propertiesLabel);
            this._securityLevelsGroupBox.Controls.Add(this._levelsIdLabel);
            this._securityLevelsGroupBox.Controls.Add(this._downButton);
            this._securityLevelsGroupBox.Controls.Add(this._upButton);
            this._securityLevelsGroupBox.Controls.Add(this._securityLevelsListBox);
            this._securityLevelsGroupBox.Controls.Add(this._removeButton);
            this._securityLevelsGroupBox.Controls.Add(this._addButton);
            this._securityLevelsGroupBox.Controls.Add(this._levelPropertyGrid);
            this._securityLevelsGroupBox.Location = new System.Drawing.Point(14, 5);
            this._securityLevelsGroupBox.Name = "_securityLevelsGroupBox";
            this._securityLevelsGroupBox.Size = new System.Drawing.Size(468, 353);
            this._securityLevelsGroupBox.TabIndex = 1;
            this._securityLevelsGroupBox.TabStop = false;
            // 
            // _propertiesLabel
            // 
            this._propertiesLabel.Location = new System.Drawing.Point(250, 16);
            this._propertiesLabel.Name = "_propertiesLabel";
            this._propertiesLabel.Size = new System.Drawing.Size(100, 16);
            this._propertiesLabel.TabIndex = 23;
            this._propertiesLabel.Text = "Properties:";
            this._propertiesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _levelsIdLabel
            // 
            this._levelsIdLabel.Location = new System.Drawing.Point(20, 16);
            this._levelsIdLabel.Name = "_levelsIdLabel";
            this._levelsIdLabel.Size = new System.Drawing.Size(100, 16);
            this._levelsIdLabel.TabIndex = 22;
            this._levelsIdLabel.Text = "Levels:";
            this._levelsIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _downButton
            // 
            this._downButton.Enabled = false;
            this._downButton.Image = Obtanix.SidBuilder.Properties.Resources.SelectionDown;
            this._downButton.Location = new System.Drawing.Point(210, 80);
            this._downButton.Name = "_downButton";
            this._downButton.Size = new System.Drawing.Size(24, 23);
            this._downButton.TabIndex = 21;
            this._downButton.Click += new System.EventHandler(this._downButton_Click);
            // 
            // _upButton
            // 
            this._upButton.Enabled = false;
            this._upButton.Image = Obtanix.SidBuilder.Properties.Resources.SelectionUp;
            this._upButton.Location = new System.Drawing.Point(210, 50);
            this._upButton.Name = "_upButton";
            this._upButton.Size = new System.Drawing.Size(24, 23);
            this._upButton.TabIndex = 20;
            this._upButton.Click += new System.EventHandler(this._upButton_Click);
            // 
            // _securityLevelsListBox
            // 
            this._securityLevelsListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this._securityLevelsListBox.Location = new System.Drawing.Point(20, 40);
            this._securityLevelsListBox.Name = "_securityLevelsListBox";
            this._securityLevelsListBox.Size = new System.Drawing.Size(175, 238);
            this._securityLevelsListBox.TabIndex = 19;
            this._securityLevelsListBox.SelectedIndexChanged += new System.EventHandler(this._securityLevelsListBox_SelectedIndexChanged);
            // 
            // _removeButton
            // 
            this._removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._removeButton.Enabled = false;
            this._removeButton.Location = new System.Drawing.Point(110, 309);
            this._removeButton.Name = "_removeButton";
            this._removeButton.Size = new System.Drawing.Size(72, 24);
            this._removeButton.TabIndex = 18;
            this._removeButton.Text = "Remove";
            this._removeButton.Click += new System.EventHandler(this._removeButton_Click);
            // 
            // _addButton
            // 
            this._addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._addButton.Location = new System.Drawing.Point(30, 309);
            this._addButton.Name = "_addButton";
            this._addButton.Size = new System.Drawing.Size(72, 24);
            this._addButton.TabIndex = 17;
            this._addButton.Text = "Add";
            this._addButton.Click += new System.EventHandler(this._addButton_Click);
            // 
            // _levelPropertyGrid
            // 
            this._levelPropertyGrid.AllowDrop = true;
            this._levelPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._levelPropertyGrid.HelpVisible = false;
            this._levelPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._levelPropertyGrid.Location = new System.Drawing.Point(250, 40);
            this._levelPropertyGrid.Name = "_levelPropertyGrid";
            this._levelPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this._levelPropertyGrid.Size = new System.Drawing.Size(198, 293);
            this._levelPropertyGrid.TabIndex = 16;
            this._levelPropertyGrid.ToolbarVisible = false;
            this._levelPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._levelPropertyGrid_PropertyValueChanged);
            // 
            // SecurityProtocolPanel
            // 
            this.Controls.Add(this._centerPanel);
            this.Controls.Add(this._northPanel);
            this.Name = "SecurityProtocolPanel";
            this.Size = new System.Drawing.Size(500, 400);
            this._northPanel.ResumeLayout(false);
            this._centerPanel.ResumeLayout(false);
            this._securityLevelsGroupBox.ResumeLayout(false);      
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.GroupBox _securityLevelsGroupBox;
        private System.Windows.Forms.Label _propertiesLabel;
        private System.Windows.Forms.Label _levelsIdLabel;
        private System.Windows.Forms.Button _downButton;
        private System.Windows.Forms.Button _upButton;
        private System.Windows.Forms.ListBox _securityLevelsListBox;
        private System.Windows.Forms.Button _removeButton;
        private System.Windows.Forms.Button _addButton;
        private System.Windows.Forms.PropertyGrid _levelPropertyGrid;
        private System.Windows.Forms.Panel _northPanel;
        private System.Windows.Forms.Label _headerLabel;
        private System.Windows.Forms.Panel _centerPanel;
    }
}
