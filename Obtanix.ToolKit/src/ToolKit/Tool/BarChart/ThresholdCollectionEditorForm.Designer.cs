using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.BarChart
{
    partial class ThresholdCollectionEditorForm
    {
        private System.ComponentModel.IContainer components;
        private ThresholdListBox _thresholdListBox;
        private Label _listTitle;
        private PropertyGrid _thresholdProperties;
        private Button _addButton;
        private Button _removeButton;
        private Separator separator1;
        private Button _closeButton;
        private Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLineListBox _referenceLineListBox;

        private void InitializeComponent()
        {
            this._listTitle = new Label();
            this._thresholdListBox = new ThresholdListBox();
            this._referenceLineListBox = new Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLineListBox();
            this._thresholdProperties = new PropertyGrid();
            this.separator1 = new Separator();
            this._addButton = new Button();
            this._removeButton = new Button();
            this._closeButton = new Button();
            this.SuspendLayout();
            // 
            // _listTitle
            // 
            this._listTitle.AutoSize = true;
            this._listTitle.Location = new Point(12, 12);
            this._listTitle.Name = "_listTitle";
            this._listTitle.Size = new Size(0, 13);
            this._listTitle.TabIndex = 1;
            // 
            // _thresholdListBox
            // 
            this._thresholdListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this._thresholdListBox.FormattingEnabled = true;
            this._thresholdListBox.Location = new Point(12, 31);
            this._thresholdListBox.Name = "_thresholdListBox";
            this._thresholdListBox.SelectedItem = null;
            this._thresholdListBox.Size = new Size(170, 212);
            this._thresholdListBox.TabIndex = 0;
            this._thresholdListBox.SelectedIndexChanged += new System.EventHandler(this.DataPointList_SelectedIndexChanged);
            // 
            // _referenceLineListBox
            // 
            this._referenceLineListBox.FormattingEnabled = true;
            this._referenceLineListBox.Location = new Point(12, 31);
            this._referenceLineListBox.Name = "_referenceLineListBox";
            this._referenceLineListBox.SelectedItem = null;
            this._referenceLineListBox.Size = new Size(170, 212);
            this._referenceLineListBox.TabIndex = 0;
            this._referenceLineListBox.SelectedIndexChanged += new System.EventHandler(this.DataPointList_SelectedIndexChanged);
            // 
            // _thresholdProperties
            // 
            this._thresholdProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._thresholdProperties.Location = new Point(188, 31);
            this._thresholdProperties.Name = "_thresholdProperties";
            this._thresholdProperties.Size = new Size(422, 250);
            this._thresholdProperties.TabIndex = 2;
            this._thresholdProperties.ToolbarVisible = false;
            this._thresholdProperties.PropertyValueChanged += new PropertyValueChangedEventHandler(this.ThresholdProperties_PropertyValueChanged);
            // 
            // separator1
            // 
            this.separator1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.separator1.LineColor = SystemColors.ControlDark;
            this.separator1.Location = new Point(12, 287);
            this.separator1.Name = "separator1";
            this.separator1.Size = new Size(598, 14);
            this.separator1.TabIndex = 5;
            this.separator1.TabStop = false;
            // 
            // _addButton
            // 
            this._addButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this._addButton.Location = new Point(12, 257);
            this._addButton.Name = "_addButton";
            this._addButton.Size = new Size(75, 23);
            this._addButton.TabIndex = 3;
            this._addButton.Text = "&Add";
            this._addButton.UseVisualStyleBackColor = true;
            this._addButton.Click += new System.EventHandler(this.AddButtonClicked);
            // 
            // _removeButton
            // 
            this._removeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this._removeButton.Enabled = false;
            this._removeButton.Location = new Point(107, 257);
            this._removeButton.Name = "_removeButton";
            this._removeButton.Size = new Size(75, 23);
            this._removeButton.TabIndex = 4;
            this._removeButton.Text = "&Remove";
            this._removeButton.UseVisualStyleBackColor = true;
            this._removeButton.Click += new System.EventHandler(this.RemoveButtonClicked);
            // 
            // _closeButton
            // 
            this._closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._closeButton.DialogResult = DialogResult.Cancel;
            this._closeButton.Location = new Point(534, 295);
            this._closeButton.Name = "_closeButton";
            this._closeButton.Size = new Size(75, 23);
            this._closeButton.TabIndex = 6;
            this._closeButton.Text = "&Close";
            this._closeButton.UseVisualStyleBackColor = true;
            // 
            // ThresholdCollectionEditorForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(622, 325);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this.separator1);
            this.Controls.Add(this._removeButton);
            this.Controls.Add(this._addButton);
            this.Controls.Add(this._thresholdProperties);
            this.Controls.Add(this._listTitle);
            this.Controls.Add(this._thresholdListBox);
            this.Controls.Add(this._referenceLineListBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ThresholdCollectionEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
