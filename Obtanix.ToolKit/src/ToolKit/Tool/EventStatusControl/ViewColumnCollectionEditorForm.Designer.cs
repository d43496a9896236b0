namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    partial class ViewColumnCollectionEditorForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._closeButton = new System.Windows.Forms.Button();
            this._propertyGrid = new System.Windows.Forms.PropertyGrid();
            this._listBox = new System.Windows.Forms.ListBox();
            this._moveUpButton = new System.Windows.Forms.Button();
            this._moveDownButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this._splitContainer = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.separator2 = new Separator();
            this.separator1 = new Separator();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._splitContainer.Panel1.SuspendLayout();
            this._splitContainer.Panel2.SuspendLayout();
            this._splitContainer.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _closeButton
            // 
            this._closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._closeButton.Location = new System.Drawing.Point(528, 14);
            this._closeButton.Name = "_closeButton";
            this._closeButton.Size = new System.Drawing.Size(75, 23);
            this._closeButton.TabIndex = 9;
            this._closeButton.Text = "Close";
            this._closeButton.UseVisualStyleBackColor = true;
            // 
            // _propertyGrid
            // 
            this._propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this._propertyGrid.Location = new System.Drawing.Point(0, 0);
            this._propertyGrid.Name = "_propertyGrid";
            this._propertyGrid.Size = new System.Drawing.Size(324, 344);
            this._propertyGrid.TabIndex = 7;
            // 
            // _listBox
            // 
            this._listBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._listBox.FormattingEnabled = true;
            this._listBox.Location = new System.Drawing.Point(2, 21);
            this._listBox.Name = "_listBox";
            this._listBox.Size = new System.Drawing.Size(216, 316);
            this._listBox.TabIndex = 10;
            this._listBox.SelectedValueChanged += new System.EventHandler(this.ListBox_SelectedValueChanged);
            // 
            // _moveUpButton
            // 
            this._moveUpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._moveUpButton.Image = global::Obtanix.ToolKit.Properties.Resources.ArrowUp;
            this._moveUpButton.Location = new System.Drawing.Point(226, 50);
            this._moveUpButton.Name = "_moveUpButton";
            this._moveUpButton.Size = new System.Drawing.Size(30, 27);
            this._moveUpButton.TabIndex = 11;
            this._toolTip.SetToolTip(this._moveUpButton, "Move selected column up");
            this._moveUpButton.UseVisualStyleBackColor = true;
            this._moveUpButton.Click += new System.EventHandler(this.MoveUpButton_Click);
            // 
            // _moveDownButton
            // 
            this._moveDownButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._moveDownButton.Image = global::Obtanix.ToolKit.Properties.Resources.ArrowDown;
            this._moveDownButton.Location = new System.Drawing.Point(226, 90);
            this._moveDownButton.Name = "_moveDownButton";
            this._moveDownButton.Size = new System.Drawing.Size(30, 27);
            this._moveDownButton.TabIndex = 12;
            this._toolTip.SetToolTip(this._moveDownButton, "Move selected column down");
            this._moveDownButton.UseVisualStyleBackColor = true;
            this._moveDownButton.Click += new System.EventHandler(this.MoveDownButton_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(2, 2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.TabIndex = 13;
            this.label1.Text = "Event Columns:";
            // 
            // _splitContainer
            // 
            this._splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this._splitContainer.Location = new System.Drawing.Point(10, 10);
            this._splitContainer.Name = "_splitContainer";
            // 
            // _splitContainer.Panel1
            // 
            this._splitContainer.Panel1.Controls.Add(this.separator2);
            this._splitContainer.Panel1.Controls.Add(this._listBox);
            this._splitContainer.Panel1.Controls.Add(this._moveUpButton);
            this._splitContainer.Panel1.Controls.Add(this.label1);
            this._splitContainer.Panel1.Controls.Add(this._moveDownButton);
            // 
            // _splitContainer.Panel2
            // 
            this._splitContainer.Panel2.Controls.Add(this._propertyGrid);
            this._splitContainer.Size = new System.Drawing.Size(595, 344);
            this._splitContainer.SplitterDistance = 267;
            this._splitContainer.TabIndex = 15;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this._closeButton);
            this.panel1.Controls.Add(this.separator1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 354);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(615, 47);
            this.panel1.TabIndex = 16;
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel2.Location = new System.Drawing.Point(0, 10);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(10, 344);
            this.panel2.TabIndex = 17;
            // 
            // panel3
            // 
            this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel3.Location = new System.Drawing.Point(605, 10);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(10, 344);
            this.panel3.TabIndex = 18;
            // 
            // separator2
            // 
            this.separator2.Dock = System.Windows.Forms.DockStyle.Right;
            this.separator2.LineColor = System.Drawing.SystemColors.ControlDark;
            this.separator2.Location = new System.Drawing.Point(263, 0);
            this.separator2.Name = "separator2";
            this.separator2.Orientation = Separator.Directions.Vertical;
            this.separator2.Size = new System.Drawing.Size(4, 344);
            this.separator2.TabIndex = 14;
            this.separator2.TabStop = false;
            // 
            // separator1
            // 
            this.separator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            this.separator1.Location = new System.Drawing.Point(3, 3);
            this.separator1.Name = "separator1";
            this.separator1.Size = new System.Drawing.Size(610, 10);
            this.separator1.TabIndex = 8;
            this.separator1.TabStop = false;
            // 
            // ViewColumnCollectionEditorForm
            // 
            this.AcceptButton = this._closeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(615, 401);
            this.Controls.Add(this._splitContainer);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ViewColumnCollectionEditorForm";
            this.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit Event Columns";
            this._splitContainer.Panel1.ResumeLayout(false);
            this._splitContainer.Panel2.ResumeLayout(false);
            this._splitContainer.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button _closeButton;
        private Separator separator1;
        private System.Windows.Forms.PropertyGrid _propertyGrid;
        private System.Windows.Forms.ListBox _listBox;
        private System.Windows.Forms.Button _moveUpButton;
        private System.Windows.Forms.Button _moveDownButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.SplitContainer _splitContainer;
        private System.Windows.Forms.Panel panel1;
        private Separator separator2;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ToolTip _toolTip;
    }
}
