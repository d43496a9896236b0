namespace Obtanix.SidBuilder.EventStatusDefinition
{
    partial class EventAttributeDescriptorListEditor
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
            this._sbClose = new System.Windows.Forms.Button();
            this.separator1 = new Separator();
            this._sbRemove = new System.Windows.Forms.Button();
            this._sbAdd = new System.Windows.Forms.Button();
            this._objectProperty = new System.Windows.Forms.PropertyGrid();
            this._lbObjectList = new System.Windows.Forms.ListBox();
            this._sbMoveUp = new System.Windows.Forms.Button();
            this._sbMoveDown = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _sbClose
            // 
            this._sbClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._sbClose.Location = new System.Drawing.Point(445, 378);
            this._sbClose.Name = "_sbClose";
            this._sbClose.Size = new System.Drawing.Size(75, 23);
            this._sbClose.TabIndex = 17;
            this._sbClose.Text = "Close";
            this._sbClose.UseVisualStyleBackColor = true;
            this._sbClose.Click += new System.EventHandler(this._sbClose_Click);
            // 
            // separator1
            // 
            this.separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            this.separator1.Location = new System.Drawing.Point(12, 358);
            this.separator1.Name = "separator1";
            this.separator1.Size = new System.Drawing.Size(508, 14);
            this.separator1.TabIndex = 16;
            this.separator1.TabStop = false;
            // 
            // _sbRemove
            // 
            this._sbRemove.Location = new System.Drawing.Point(108, 328);
            this._sbRemove.Name = "_sbRemove";
            this._sbRemove.Size = new System.Drawing.Size(75, 23);
            this._sbRemove.TabIndex = 15;
            this._sbRemove.Text = "Remove";
            this._sbRemove.UseVisualStyleBackColor = true;
            this._sbRemove.Click += new System.EventHandler(this._sbRemove_Click);
            // 
            // _sbAdd
            // 
            this._sbAdd.Location = new System.Drawing.Point(27, 328);
            this._sbAdd.Name = "_sbAdd";
            this._sbAdd.Size = new System.Drawing.Size(75, 23);
            this._sbAdd.TabIndex = 14;
            this._sbAdd.Text = "Add";
            this._sbAdd.UseVisualStyleBackColor = true;
            this._sbAdd.Click += new System.EventHandler(this._sbAdd_Click);
            // 
            // _objectProperty
            // 
            this._objectProperty.Location = new System.Drawing.Point(285, 11);
            this._objectProperty.Name = "_objectProperty";
            this._objectProperty.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this._objectProperty.Size = new System.Drawing.Size(236, 340);
            this._objectProperty.TabIndex = 13;
            this._objectProperty.ToolbarVisible = false;
            this._objectProperty.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._objectProperty_PropertyValueChanged);
            // 
            // _lbObjectList
            // 
            this._lbObjectList.FormattingEnabled = true;
            this._lbObjectList.Location = new System.Drawing.Point(12, 12);
            this._lbObjectList.Name = "_lbObjectList";
            this._lbObjectList.Size = new System.Drawing.Size(186, 303);
            this._lbObjectList.TabIndex = 12;
            this._lbObjectList.SelectedIndexChanged += new System.EventHandler(this._lbObjectList_SelectedIndexChanged);
            // 
            // _sbMoveUp
            // 
            this._sbMoveUp.Image = global::Obtanix.SidBuilder.Properties.Resources.ArrowUp;
            this._sbMoveUp.Location = new System.Drawing.Point(204, 52);
            this._sbMoveUp.Name = "_sbMoveUp";
            this._sbMoveUp.Size = new System.Drawing.Size(75, 45);
            this._sbMoveUp.TabIndex = 18;
            this._sbMoveUp.UseVisualStyleBackColor = true;
            this._sbMoveUp.Click += new System.EventHandler(this._sbMoveUp_Click);
            // 
            // _sbMoveDown
            // 
            this._sbMoveDown.Image = global::Obtanix.SidBuilder.Properties.Resources.ArrowDown;
            this._sbMoveDown.Location = new System.Drawing.Point(204, 211);
            this._sbMoveDown.Name = "_sbMoveDown";
            this._sbMoveDown.Size = new System.Drawing.Size(75, 45);
            this._sbMoveDown.TabIndex = 19;
            this._sbMoveDown.UseVisualStyleBackColor = true;
            this._sbMoveDown.Click += new System.EventHandler(this._sbMoveDown_Click);
            // 
            // EventAttributeDescriptorListEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._sbClose;
            this.ClientSize = new System.Drawing.Size(532, 411);
            this.Controls.Add(this._sbMoveDown);
            this.Controls.Add(this._sbMoveUp);
            this.Controls.Add(this._sbClose);
            this.Controls.Add(this.separator1);
            this.Controls.Add(this._sbRemove);
            this.Controls.Add(this._sbAdd);
            this.Controls.Add(this._objectProperty);
            this.Controls.Add(this._lbObjectList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventAttributeDescriptorListEditor";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Event Attribute Descriptor List Editor";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button _sbClose;
        private Separator separator1;
        private System.Windows.Forms.Button _sbRemove;
        private System.Windows.Forms.Button _sbAdd;
        private System.Windows.Forms.PropertyGrid _objectProperty;
        private System.Windows.Forms.ListBox _lbObjectList;
        private System.Windows.Forms.Button _sbMoveUp;
        private System.Windows.Forms.Button _sbMoveDown;
    }
}
