/*
 * A modal dialog for editing a data type descriptor as a plain integer, an enumeration or bit
 * fields. All three editor panels are built up front from the same descriptor, and the radio
 * buttons swap one of them into the slot first held by the default panel. The Descriptor property
 * reads the result back from whichever panel is showing. The OK button's enabled state follows the
 * chosen panel; for enumerations it is enabled only once that panel yields a descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.Utility;
using EnumeratedIntegerDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using BitFieldsDescriptor = Obtanix.SidBuilder.Specification.Descriptors.BitFieldsDescriptor;

namespace Obtanix.SidBuilder.Editors
{
    internal class DataTypeDescriptorEditorForm : Form
    {
        private IDataTypeDescriptor _descriptor;
        private Button _okButton;
        private ImageList _imageList1;
        private ImageList _treeViewImageList;
        private RadioButton _bitFieldRadioButton;
        private RadioButton _enumerationRadioButton;
        private Label _label1;
        private RadioButton _integerRadioButton;
        private Panel _selectionPanel;
        private Panel _defaultPanel;
        private Label _label2;
        private System.ComponentModel.IContainer _components;
        private Control _currentPanel;
        private IntegerPanel _integerPanel;
        private EnumerationPanel _enumerationPanel;
        private Panel _panel1;
        private Separator _separator1;
        private Separator _separator2;
        private BitFieldsPanel _bitFieldsPanel;

        public DataTypeDescriptorEditorForm(IDataTypeDescriptor descriptor, SidSpecDocument sidSpecDocument)
        {
            InitializeComponent();
            _descriptor = descriptor;
            // SwitchPanel copies bounds and anchor from _currentPanel, so this must be set before
            // any switch, including those raised by setting Checked below.
            _currentPanel = _defaultPanel;
            _integerPanel = new IntegerPanel(_descriptor);
            _enumerationPanel = new EnumerationPanel(_descriptor, sidSpecDocument);
            // An enumeration added in the panel may supply the descriptor that was missing, so the
            // OK button state is re-evaluated then.
            _enumerationPanel.EnumerationAdded += new EventHandler(_enumerationPanel_EnumerationAdded);
            _bitFieldsPanel = new BitFieldsPanel(_descriptor, sidSpecDocument);
            // The first matching type test picks the panel, so the order matters if enumerated or
            // bit-field descriptors are also IntegerDescriptor instances.
            if (_descriptor is EnumeratedIntegerDescriptor)
            {
                _enumerationRadioButton.Checked = true;
                SwitchPanel(_enumerationPanel);
            }
            else if (_descriptor is BitFieldsDescriptor)
            {
                _bitFieldRadioButton.Checked = true;
                SwitchPanel(_bitFieldsPanel);
            }
            else if (_descriptor is IntegerDescriptor)
            {
                _integerRadioButton.Checked = true;
                SwitchPanel(_integerPanel);
            }
            else
                _selectionPanel.Visible = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) 
        {
            // The container owns both image lists, so disposing it releases them with the form.
            if (disposing)
            {
                if (_components != null) 
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this._components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTypeDescriptorEditorForm));
            this._treeViewImageList = new System.Windows.Forms.ImageList(this._components);
            this._imageList1 = new System.Windows.Forms.ImageList(this._components);
            this._okButton = new System.Windows.Forms.Button();
            this._bitFieldRadioButton = new System.Windows.Forms.RadioButton();
            this._enumerationRadioButton = new System.Windows.Forms.RadioButton();
            this._label1 = new System.Windows.Forms.Label();
            this._integerRadioButton = new System.Windows.Forms.RadioButton();
            this._selectionPanel = new System.Windows.Forms.Panel();
            this._defaultPanel = new System.Windows.Forms.Panel();
            this._label2 = new System.Windows.Forms.Label();
            this._panel1 = new System.Windows.Forms.Panel();
            this._separator1 = new Obtanix.SidBuilder.Editors.Separator();
            this._separator2 = new Obtanix.SidBuilder.Editors.Separator();
            this._selectionPanel.SuspendLayout();
            this._defaultPanel.SuspendLayout();
            this._panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _treeViewImageList
            // 
            this._treeViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_treeViewImageList.ImageStream")));
            this._treeViewImageList.TransparentColor = System.Drawing.Color.Magenta;
            this._treeViewImageList.Images.SetKeyName(0, "");
            this._treeViewImageList.Images.SetKeyName(1, "");
            this._treeViewImageList.Images.SetKeyName(2, "");
            this._treeViewImageList.Images.SetKeyName(3, "");
            this._treeViewImageList.Images.SetKeyName(4, "");
            this._treeViewImageList.Images.SetKeyName(5, "");
            this._treeViewImageList.Images.SetKeyName(6, "");
            this._treeViewImageList.Images.SetKeyName(7, "");
            this._treeViewImageList.Images.SetKeyName(8, "");
            this._treeViewImageList.Images.SetKeyName(9, "");
            this._treeViewImageList.Images.SetKeyName(10, "");
            this._treeViewImageList.Images.SetKeyName(11, "");
            this._treeViewImageList.Images.SetKeyName(12, "");
            // 
            // _imageList1
            // 
            this._imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this._imageList1.TransparentColor = System.Drawing.Color.Magenta;
            this._imageList1.Images.SetKeyName(0, "");
            this._imageList1.Images.SetKeyName(1, "");
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(389, 11);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 10;
            this._okButton.Text = "&OK";
            // 
            // _bitFieldRadioButton
            // 
            this._bitFieldRadioButton.AutoSize = true;
            this._bitFieldRadioButton.Location = new System.Drawing.Point(26, 56);
            this._bitFieldRadioButton.Name = "_bitFieldRadioButton";
            this._bitFieldRadioButton.Size = new System.Drawing.Size(67, 17);
            this._bitFieldRadioButton.TabIndex = 17;
            this._bitFieldRadioButton.TabStop = true;
            this._bitFieldRadioButton.Text = "Bit Fields";
            this._bitFieldRadioButton.UseVisualStyleBackColor = true;
            this._bitFieldRadioButton.CheckedChanged += new System.EventHandler(this._bitFieldRadioButton_CheckedChanged);
            // 
            // _enumerationRadioButton
            // 
            this._enumerationRadioButton.AutoSize = true;
            this._enumerationRadioButton.Location = new System.Drawing.Point(26, 79);
            this._enumerationRadioButton.Name = "_enumerationRadioButton";
            this._enumerationRadioButton.Size = new System.Drawing.Size(84, 17);
            this._enumerationRadioButton.TabIndex = 18;
            this._enumerationRadioButton.TabStop = true;
            this._enumerationRadioButton.Text = "Enumeration";
            this._enumerationRadioButton.UseVisualStyleBackColor = true;
            this._enumerationRadioButton.CheckedChanged += new System.EventHandler(this._enumerationRadioButton_CheckedChanged);
            // 
            // _label1
            // 
            this._label1.Location = new System.Drawing.Point(5, 11);
            this._label1.Name = "label1";
            this._label1.Size = new System.Drawing.Size(122, 16);
            this._label1.TabIndex = 15;
            this._label1.Text = "DataType:";
            // 
            // _integerRadioButton
            // 
            this._integerRadioButton.AutoSize = true;
            this._integerRadioButton.Location = new System.Drawing.Point(26, 33);
            this._integerRadioButton.Name = "_integerRadioButton";
            this._integerRadioButton.Size = new System.Drawing.Size(58, 17);
            this._integerRadioButton.TabIndex = 16;
            this._integerRadioButton.TabStop = true;
            this._integerRadioButton.Text = "Integer";
            this._integerRadioButton.UseVisualStyleBackColor = true;
            this._integerRadioButton.CheckedChanged += new System.EventHandler(this._integerRadioButton_CheckedChanged);
            // 
            // _selectionPanel
            // 
            this._selectionPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left))));
            this._selectionPanel.Controls.Add(this._bitFieldRadioButton);
            this._selectionPanel.Controls.Add(this._integerRadioButton);
            this._selectionPanel.Controls.Add(this._enumerationRadioButton);
            this._selectionPanel.Controls.Add(this._label1);
            this._selectionPanel.Location = new System.Drawing.Point(12, 9);
            this._selectionPanel.Name = "_selectionPanel";
            this._selectionPanel.Size = new System.Drawing.Size(131, 325);
            this._selectionPanel.TabIndex = 19;
            // 
            // _defaultPanel
            // 
            this._defaultPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._defaultPanel.Controls.Add(this._label2);
            this._defaultPanel.Location = new System.Drawing.Point(149, 9);
            this._defaultPanel.Name = "_defaultPanel";
            this._defaultPanel.Size = new System.Drawing.Size(315, 325);
            this._defaultPanel.TabIndex = 20;
            // 
            // _label2
            // 
            this._label2.AutoSize = true;
            this._label2.Location = new System.Drawing.Point(3, 139);
            this._label2.Name = "label2";
            this._label2.Size = new System.Drawing.Size(160, 13);
            this._label2.TabIndex = 0;
            this._label2.Text = "This data type cannot be edited.";
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this._separator1);
            this._panel1.Controls.Add(this._okButton);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panel1.Location = new System.Drawing.Point(0, 344);
            this._panel1.Name = "panel1";
            this._panel1.Size = new System.Drawing.Size(474, 44);
            this._panel1.TabIndex = 21;
            // 
            // _separator1
            // 
            this._separator1.Dock = System.Windows.Forms.DockStyle.Top;
            this._separator1.Location = new System.Drawing.Point(0, 0);
            this._separator1.Name = "separator1";
            this._separator1.Size = new System.Drawing.Size(474, 10);
            this._separator1.TabIndex = 11;
            this._separator1.TabStop = false;
            // 
            // _separator2
            // 
            this._separator2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this._separator2.Location = new System.Drawing.Point(141, 9);
            this._separator2.Name = "separator2";
            this._separator2.Orientation = Obtanix.SidBuilder.Editors.Separator.Directions.Vertical;
            this._separator2.Size = new System.Drawing.Size(4, 326);
            this._separator2.TabIndex = 22;
            this._separator2.TabStop = false;
            // 
            // DataTypeDescriptorEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(474, 388);
            this.ControlBox = false;
            this.Controls.Add(this._separator2);
            this.Controls.Add(this._panel1);
            this.Controls.Add(this._defaultPanel);
            this.Controls.Add(this._selectionPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataTypeDescriptorEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit DataType";
            this._selectionPanel.ResumeLayout(false);
            this._selectionPanel.PerformLayout();
            this._defaultPanel.ResumeLayout(false);
            this._defaultPanel.PerformLayout();
            this._panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        public IDataTypeDescriptor Descriptor
        {
            get
            {
                // Panels implementing IDataTypeDescriptorPanel return the edited result; the
                // default panel does not, so the descriptor passed in comes back unchanged.
                if (_currentPanel is IDataTypeDescriptorPanel)
                    return ((IDataTypeDescriptorPanel)_currentPanel).Descriptor;
                else
                    return _descriptor;
            }
        }

        private void SwitchPanel(Control panel)
        {
            // The incoming panel takes the outgoing panel's bounds and anchor so it fills the same
            // slot and resizes the same way.
            Rectangle rect = _currentPanel.Bounds;
            panel.Anchor = _currentPanel.Anchor;

            // Removing a control does not dispose it, so a panel swapped out keeps its edits if
            // its radio button is chosen again.
            Controls.Remove(_currentPanel);
            _currentPanel = panel;
            _currentPanel.Bounds = rect;
            Controls.Add(_currentPanel);
            Invalidate();
        }

        private void _integerRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SwitchPanel(_integerPanel);
            _okButton.Enabled = true;
        }

        private void _enumerationRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SwitchPanel(_enumerationPanel);
            // The enumeration panel may have no descriptor yet; a null result keeps OK disabled
            // until one is chosen or added.
            _okButton.Enabled = _enumerationPanel.Descriptor != null;
        }

        private void _bitFieldRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SwitchPanel(_bitFieldsPanel);
            _okButton.Enabled = true;
        }

        private void _enumerationPanel_EnumerationAdded(object sender, EventArgs e)
        {
            _okButton.Enabled = _enumerationPanel.Descriptor != null;
        }
    }
}
