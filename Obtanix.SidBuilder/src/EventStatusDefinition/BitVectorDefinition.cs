/*
 * Lets the user choose an 8, 16 or 32 bit vector, mark it signed, and name each bit in a
 * two-column list. The first column holds the bit index and the second holds the name. Radio
 * clicks and InitializeBitVectorList rebuild the rows through UpdateBitVectorList, and
 * BitVectorSize, IsSigned and BitNameList read the choices back. Names are edited in place: a
 * double-click lays a TextBox over the row's name cell and records the row in
 * _cuttenlyEditingIndex. Return, a click on the list or leaving the list commits the text before
 * CloseTextEditBox removes the box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SIDDesc = Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.EventStatusDefinition {
    public class BitVectorDefinition : UserControl {
        /// <summary>
        /// Size last passed to UpdateBitVectorList, which is 8 after construction.
        /// </summary>
        private int _bitVectorSize;
        /// <summary>
        /// Row whose name is being edited in place; CloseTextEditBox sets it to -1, so it only
        /// points at a row while the edit box is in the list's Controls.
        /// </summary>
        private int _cuttenlyEditingIndex;
        
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private RadioButton _rb32Bit;
        private GroupBox groupBox1;
        private RadioButton _rb16Bit;
        private RadioButton _rb8Bit;
        private CheckBox _checkBoxSigned;
        private ListView _lvBitVectorList;
        private ColumnHeader Bit;
        private ColumnHeader bitName;
      
        public BitVectorDefinition() {
            InitializeComponent();

            // Setting Checked in code does not raise Click, so the default 8-bit list is built by
            // the explicit call below.
            _rb8Bit.Checked = true;
            UpdateBitVectorList(8);
        }

        private void _rb8Bit_Click(object sender, EventArgs e)
        {
            UpdateBitVectorList(8);
        }

        private void _rb16Bit_Click(object sender, EventArgs e)
        {
            UpdateBitVectorList(16);
        }

        private void _rb32Bit_Click(object sender, EventArgs e)
        {
            UpdateBitVectorList(32);
        }

        /// <summary>
        /// Discards every row, names included, then adds one row per bit numbered from 0 with an
        /// empty name cell, so changing the size loses the names typed so far.
        /// </summary>
        private void UpdateBitVectorList(int vectorSize)
        {
            _lvBitVectorList.Items.Clear();
            _bitVectorSize = vectorSize;
            for(int i=0; i<vectorSize; i++) { // create the new size
                ListViewItem item = new ListViewItem(i.ToString());
                // The empty second subitem makes SubItems[1] exist on every row, which the editor
                // and BitNameList index directly.
                item.SubItems.Add(new ListViewItem.ListViewSubItem());
                _lvBitVectorList.Items.Add(item);
            }
        }

        public int BitVectorSize {
            get
            {
                return _bitVectorSize;
            }
        }

        public bool IsSigned {
            get
            {
                return _checkBoxSigned.Checked;
            }
        }

        /// <summary>
        /// Returns one entry per row in row order, with null for an unnamed bit; for example, an
        /// 8-bit list where only bit 0 is named Ready gives 8 entries, the first a ParameterName
        /// for Ready and the other seven null.
        /// </summary>
        public SIDDesc.ParameterName[] BitNameList
        {
            get
            {
                SIDDesc.ParameterName[] bitVectorNames = new SIDDesc.ParameterName[_lvBitVectorList.Items.Count];
                int index = 0;
                foreach (ListViewItem item in _lvBitVectorList.Items)
                {
                    if (!string.IsNullOrEmpty(item.SubItems[1].Text))
                    {
                        bitVectorNames[index] = new SIDDesc.ParameterName(item.SubItems[1].Text);
                    }
                    else
                    {
                        bitVectorNames[index] = null;
                    }
                    index++;
                }
                return bitVectorNames;
            }

        }
        /// <summary>
        /// Sizes other than 8, 16 or 32 return at once and leave the control unchanged. For a
        /// supported size the rows are rebuilt from bitVectorList, so the row count follows the
        /// array length while BitVectorSize keeps vectorSize, and null entries become rows with an
        /// empty name.
        /// </summary>
        public void InitializeBitVectorList(int vectorSize, bool isSigned, SIDDesc.ParameterName[] bitVectorList)
        {
            switch (vectorSize)
            {
                case 8:
                    _rb8Bit.Checked = true;
                    UpdateBitVectorList(8);
                    break;
                case 16:
                    _rb16Bit.Checked = true;
                    UpdateBitVectorList(16);
                    break;
                case 32:
                    _rb32Bit.Checked = true;
                    UpdateBitVectorList(32);
                    break;
                default:
                    return;
            }
            _checkBoxSigned.Checked = isSigned;
            // Drops the blank rows UpdateBitVectorList just made, so that call's remaining effect
            // is setting _bitVectorSize.
            _lvBitVectorList.Items.Clear();
            int bitIndex = 0;
            foreach (SIDDesc.ParameterName name in bitVectorList)
            {
                ListViewItem item = new ListViewItem(bitIndex.ToString());
                if (name != null)
                {
                    item.SubItems.Add(new ListViewItem.ListViewSubItem(item, name.DisplayName));
                }
                else
                {
                    item.SubItems.Add(new ListViewItem.ListViewSubItem());
                }
                _lvBitVectorList.Items.Add(item);
                bitIndex++;
            }
        }

        private void _lvBitVectorList_DoubleClick(object sender, EventArgs e)    
        {
            // Start editing the selected Text.
            if (_lvBitVectorList.SelectedItems.Count > 0)
            {
                // The box covers only the name column: it starts at the first column's width and
                // is the row width minus that. For example, a 217-pixel row with the 41-pixel Bit
                // column gives a 176-pixel box at x 41.
                Rectangle itemRect = _lvBitVectorList.GetItemRect(_lvBitVectorList.SelectedIndices[0]);
                TextBox inplaceEditBox = new TextBox();
                inplaceEditBox.Location = new Point(_lvBitVectorList.Columns[0].Width, itemRect.Y);
                inplaceEditBox.Size = new Size(itemRect.Width - _lvBitVectorList.Columns[0].Width, itemRect.Height);
                inplaceEditBox.BorderStyle = BorderStyle.Fixed3D;
                inplaceEditBox.KeyDown += new KeyEventHandler(_inplaceEditBox_KeyDown);
                inplaceEditBox.KeyPress += new KeyPressEventHandler(_inplaceEditBox_KeyPress);
                inplaceEditBox.Text = _lvBitVectorList.SelectedItems[0].SubItems[1].Text;
                _cuttenlyEditingIndex = _lvBitVectorList.SelectedIndices[0];
                // Adding the box as a child of the list marks an edit as open, and the Click and
                // Leave handlers test the list's Controls count for it.
                _lvBitVectorList.Controls.Add(inplaceEditBox);
                inplaceEditBox.Show();
                inplaceEditBox.Focus();
                
             }
        }

        private void _inplaceEditBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == ' ')
            {
                // Swallowing the space keeps it out of the box, so typed names contain no spaces.
                e.Handled = true; // No spaces in the bit name
            }
            base.OnKeyPress(e);
        }

        private void _inplaceEditBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    {
                        // Commit must come before CloseTextEditBox, which disposes the box and
                        // resets _cuttenlyEditingIndex to -1.
                        CommitTextEditText((TextBox)sender, _lvBitVectorList.Items[_cuttenlyEditingIndex].SubItems[1]);
                        e.Handled = true;
                        CloseTextEditBox((TextBox)sender);
                        break;
                    }
                case Keys.Escape:
                    {
                        // Escape closes without committing, so the row keeps its previous name.
                        e.Handled = true;
                        CloseTextEditBox((TextBox)sender);
                        break;
                    }
                
            }
            base.OnKeyDown(e);
        }

        private void _lvBitVectorList_Click(object sender, EventArgs e)
        {
            // A click in the list while an edit is open commits it to the edited row and closes
            // the box.
            if (_lvBitVectorList.Controls.Count > 0)
            {
                CommitTextEditText((TextBox)_lvBitVectorList.Controls[0], _lvBitVectorList.Items[_cuttenlyEditingIndex].SubItems[1]);
                CloseTextEditBox((TextBox)_lvBitVectorList.Controls[0]);
            }
        }

        private void _lvBitVectorList_Leave(object sender, EventArgs e)
        {
            // Moving focus out of the list commits the open edit in the same way.
            if (_lvBitVectorList.Controls.Count > 0)
            {
                CommitTextEditText((TextBox)_lvBitVectorList.Controls[0], _lvBitVectorList.Items[_cuttenlyEditingIndex].SubItems[1]);
                CloseTextEditBox((TextBox)_lvBitVectorList.Controls[0]);
            }
        }




        /// <summary>
        /// Unhooks the key handlers before disposing the box, then clears the list's children,
        /// which ends the open-edit state the Click and Leave handlers look for.
        /// </summary>
        private void CloseTextEditBox(TextBox tb)
        {
            
            tb.KeyDown -= new KeyEventHandler(_inplaceEditBox_KeyDown);
            tb.KeyPress -= new KeyPressEventHandler(_inplaceEditBox_KeyPress);
            
            tb.Dispose();
            _cuttenlyEditingIndex = -1;
            _lvBitVectorList.Controls.Clear();
            

        }

        private void CommitTextEditText(TextBox tb, ListViewItem.ListViewSubItem subItem)
        {
            // An empty edit stores null rather than text, and BitNameList then reports that bit as
            // a null entry.
            if (tb.Text.Length == 0)
            {
                subItem.Text = null;
            }
            else
            {
                subItem.Text = tb.Text;
            }
        }


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
			
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this._rb32Bit = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._rb16Bit = new System.Windows.Forms.RadioButton();
            this._rb8Bit = new System.Windows.Forms.RadioButton();
            this._checkBoxSigned = new System.Windows.Forms.CheckBox();
            this._lvBitVectorList = new System.Windows.Forms.ListView();
            this.Bit = new System.Windows.Forms.ColumnHeader();
            this.bitName = new System.Windows.Forms.ColumnHeader();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _rb32Bit
            // 
            this._rb32Bit.AutoSize = true;
            this._rb32Bit.Location = new System.Drawing.Point(7, 66);
            this._rb32Bit.Name = "_rb32Bit";
            this._rb32Bit.Size = new System.Drawing.Size(52, 17);
            this._rb32Bit.TabIndex = 2;
            this._rb32Bit.TabStop = true;
            this._rb32Bit.Text = "32 Bit";
            this._rb32Bit.UseVisualStyleBackColor = true;
            this._rb32Bit.Click += new System.EventHandler(this._rb32Bit_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._rb32Bit);
            this.groupBox1.Controls.Add(this._rb16Bit);
            this.groupBox1.Controls.Add(this._rb8Bit);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(96, 99);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Bit Vector Size";
            // 
            // _rb16Bit
            // 
            this._rb16Bit.AutoSize = true;
            this._rb16Bit.Location = new System.Drawing.Point(7, 43);
            this._rb16Bit.Name = "_rb16Bit";
            this._rb16Bit.Size = new System.Drawing.Size(52, 17);
            this._rb16Bit.TabIndex = 1;
            this._rb16Bit.TabStop = true;
            this._rb16Bit.Text = "16 Bit";
            this._rb16Bit.UseVisualStyleBackColor = true;
            this._rb16Bit.Click += new System.EventHandler(this._rb16Bit_Click);
            // 
            // _rb8Bit
            // 
            this._rb8Bit.AutoSize = true;
            this._rb8Bit.Location = new System.Drawing.Point(7, 20);
            this._rb8Bit.Name = "_rb8Bit";
            this._rb8Bit.Size = new System.Drawing.Size(46, 17);
            this._rb8Bit.TabIndex = 0;
            this._rb8Bit.TabStop = true;
            this._rb8Bit.Text = "8 Bit";
            this._rb8Bit.UseVisualStyleBackColor = true;
            this._rb8Bit.Click += new System.EventHandler(this._rb8Bit_Click);
            // 
            // _checkBoxSigned
            // 
            this._checkBoxSigned.AutoSize = true;
            this._checkBoxSigned.Location = new System.Drawing.Point(105, 46);
            this._checkBoxSigned.Name = "_checkBoxSigned";
            this._checkBoxSigned.Size = new System.Drawing.Size(59, 17);
            this._checkBoxSigned.TabIndex = 3;
            this._checkBoxSigned.Text = "Signed";
            this._checkBoxSigned.UseVisualStyleBackColor = true;
            // 
            // _lvBitVectorList
            // 
            this._lvBitVectorList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Bit,
            this.bitName});
            this._lvBitVectorList.FullRowSelect = true;
            this._lvBitVectorList.GridLines = true;
            this._lvBitVectorList.Location = new System.Drawing.Point(4, 109);
            this._lvBitVectorList.MultiSelect = false;
            this._lvBitVectorList.Name = "_lvBitVectorList";
            this._lvBitVectorList.Size = new System.Drawing.Size(221, 166);
            this._lvBitVectorList.TabIndex = 4;
            this._lvBitVectorList.UseCompatibleStateImageBehavior = false;
            this._lvBitVectorList.View = System.Windows.Forms.View.Details;
            this._lvBitVectorList.DoubleClick += new System.EventHandler(this._lvBitVectorList_DoubleClick);
            this._lvBitVectorList.Leave += new System.EventHandler(this._lvBitVectorList_Leave);
            this._lvBitVectorList.Click += new System.EventHandler(this._lvBitVectorList_Click);
            // 
            // Bit
            // 
            this.Bit.Text = "Bit";
            this.Bit.Width = 41;
            // 
            // bitName
            // 
            this.bitName.Text = "Name";
            this.bitName.Width = 169;
            // 
            // BitVectorDefinition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._lvBitVectorList);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this._checkBoxSigned);
            this.Size = new System.Drawing.Size(228, 285);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
