using System.Windows.Forms;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// This component provides the ability to edit the event status constant
    /// definitions.
    /// </summary>
    public class EventStatusConstantDefinition : System.Windows.Forms.Form
    {
        /// <summary>
        /// A listing of the currently selected constant values.
        /// </summary>
        private System.Collections.Generic.IDictionary<Specification.Descriptors.EventConstantAttributeDescriptor, string> _currentConstantList;

        /// <summary>
        /// Tracks which control currently has the attribute item focus.
        /// </summary>
        private int _currentlyEditingIndex;

        /// <summary>
        /// The needed designer private object container.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Displays the attribute values currently used.
        /// </summary>
        private System.Windows.Forms.ListView _lvAttributeValueList;

        /// <summary>
        /// Horizontal separator displayed on the control.
        /// </summary>
        private Separator separator1;

        /// <summary>
        /// Control to grant the close ability from the form.
        /// </summary>
        private System.Windows.Forms.Button _sbClose;

        /// <summary>
        /// ListView column header for the attribute names.
        /// </summary>
        private System.Windows.Forms.ColumnHeader columnHeader1;

        /// <summary>
        /// ListView column header for the current attribute value.
        /// </summary>
        private System.Windows.Forms.ColumnHeader columnHeader2;

        /// <summary>
        /// The constants dictionary is edited in place: every commit writes straight into it, so
        /// the caller sees the changes without a result property. A null value means the constant
        /// is unset.
        /// </summary>
        public EventStatusConstantDefinition(System.Collections.Generic.IDictionary<Specification.Descriptors.EventConstantAttributeDescriptor, string> constants, System.ComponentModel.ISite site)
        {
            InitializeComponent();

            Site = site;

            _currentConstantList = constants;

            PopulateListDisplay();
        }

        private void PopulateListDisplay()
        {
            foreach (System.Collections.Generic.KeyValuePair<Specification.Descriptors.EventConstantAttributeDescriptor, string> o in new System.Collections.Generic.Dictionary<Specification.Descriptors.EventConstantAttributeDescriptor, string>(_currentConstantList))
            {
                var lvItem = new System.Windows.Forms.ListViewItem(o.Key.ToString());
                // The key is kept in Tag because double-click and commit read it back to find the
                // dictionary entry.
                lvItem.Tag = o.Key;
                // A null value displays the descriptor's initial value. The dictionary entry stays
                // null until something is committed.
                if (o.Value != null)
                    lvItem.SubItems.Add(new System.Windows.Forms.ListViewItem.ListViewSubItem(lvItem, o.Value.ToString()));
                else
                    lvItem.SubItems.Add(new System.Windows.Forms.ListViewItem.ListViewSubItem(lvItem, o.Key.GetInitialValue()));

                _lvAttributeValueList.Items.Add(lvItem);
            }
        }

        private void _sbClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void _lvAttributeValueList_DoubleClick(object sender, System.EventArgs e)
        {
            if (_lvAttributeValueList.SelectedItems.Count > 0 && _lvAttributeValueList.SelectedItems[0].Tag != null)
            {
                // Since the item has been selected and a "Tag" has been specified, we can go ahead, assume that this sub item (SubItems[1])
                // must be a constant that should be editable and present an in-place editing box.
                System.Drawing.Rectangle rect = _lvAttributeValueList.GetItemRect(_lvAttributeValueList.SelectedIndices[0]);
                var eventConstant = (Specification.Descriptors.EventConstantAttributeDescriptor)_lvAttributeValueList.SelectedItems[0].Tag;
                var dimModifier = eventConstant.DataTypeDescriptor;

                Control inplaceControl = null;

                // Boolean constants get a true/false combo box. String constants get a text box
                // limited to MaxSize. Every other type gets an unlimited text box that is checked
                // on Return.
                if (dimModifier is Obtanix.Sid.Descriptors.BooleanDescriptor)
                {
                    inplaceControl = InitializeComboBox();
                }
                else if (dimModifier is Obtanix.Sid.Descriptors.StringDescriptor)
                {
                    inplaceControl = InitializeTextBox(((Obtanix.Sid.Descriptors.StringDescriptor)dimModifier).MaxSize);
                }
                else
                {
                    inplaceControl = InitializeTextBox(0);
                }
                
                // This places the editor over the Value column. For example, a 357-wide row with a
                // 171-wide first column gives an editor at x = 171 that is 186 wide.
                inplaceControl.Location = new System.Drawing.Point(_lvAttributeValueList.Columns[0].Width, rect.Y);
                inplaceControl.Size = new System.Drawing.Size(rect.Width - _lvAttributeValueList.Columns[0].Width, rect.Height);
                // The row index is stored because the editor's handlers use it, not the current
                // selection, to find the row to commit. It is -1 while no editor is open.
                _currentlyEditingIndex = _lvAttributeValueList.SelectedIndices[0];
                
                // The editor is a child of the list view. Click and Leave treat Controls.Count > 0
                // as "an edit is open" and Controls[0] as the editor, so only one child may exist
                // there.
                _lvAttributeValueList.Controls.Add(inplaceControl);
                inplaceControl.Show();
                inplaceControl.Focus();
            }
        }

        private Control InitializeTextBox( int maxLength )
        {
            var rv = new TextBox();
            rv.Text = _lvAttributeValueList.SelectedItems[0].SubItems[1].Text;
            rv.KeyDown += new KeyEventHandler(_inplaceEditBox_KeyDown);
            rv.BorderStyle = BorderStyle.Fixed3D;
            // MaxLength is set only for a positive size, so 0 keeps the TextBox default.
            if (maxLength > 0)
                rv.MaxLength = maxLength;
            return rv;
        }

        private Control InitializeComboBox()
        {
            var rv = new ComboBox() { Items = { "true", "false" }, Text = _lvAttributeValueList.SelectedItems[0].SubItems[1].Text };
            // Choosing a value commits it and closes the combo box at once.
            rv.SelectedIndexChanged += new System.EventHandler(_inplaceComboBox_SelectedIndexChanged);
            return rv;
        }

        private void _inplaceComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            CommitTextEditText(((Control)sender), _lvAttributeValueList.Items[_currentlyEditingIndex]);
            CloseComboBox(((ComboBox)sender));
        }

        private void _inplaceEditBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Do some additional keyboard event checks here to verify that the correct keys are being entered.  The key events specified here have to do with
            // committing the text entered and closing the edit box.
            switch (e.KeyCode)
            {
                case Keys.Return:
                    var eventConstant = (Specification.Descriptors.EventConstantAttributeDescriptor)_lvAttributeValueList.Items[_currentlyEditingIndex].Tag;

                    // String constants skip parsing, so any text is accepted, limited only by
                    // MaxLength.
                    if (eventConstant != null && eventConstant.DataTypeDescriptor != null && eventConstant.DataTypeDescriptor.GetType() != typeof(Obtanix.Sid.Descriptors.StringDescriptor))
                    {
                        var textValueTest = new Obtanix.Sid.TextValue(((TextBox) sender).Text);
                        
                        // Verify that the text we are storing can be converted into the "real value" for us to store.
                        if (!eventConstant.DataTypeDescriptor.CanParse(textValueTest))
                        {
                            // If the text fails to parse, nothing is committed and the editor
                            // stays open.
                            e.Handled = true;
                            break;
                        }
                        
                        // If it's an integer descriptor, ensure it's within a valid range.
                        if (eventConstant.DataTypeDescriptor is Obtanix.Sid.Descriptors.IntegerDescriptor)
                        {
                            // A FormatException from the range check is handled like an
                            // out-of-range value: the editor stays open.
                            try
                            {
                                if (!eventConstant.VerifyValueWithinRange(textValueTest))
                                {
                                    e.Handled = true;
                                    break;
                                }
                            }
                            catch (System.FormatException)
                            {
                                e.Handled = true;
                                break;
                            }
                        }
                    }

                    // The commit must come before closing, because closing disposes the box and
                    // resets _currentlyEditingIndex to -1.
                    CommitTextEditText((Control)sender, _lvAttributeValueList.Items[_currentlyEditingIndex]);
                    CloseTextEditBox((TextBox)sender);
                    e.Handled = true;
                    break;
                
                case Keys.Escape:
                    // Escape discards the typed text, leaving the cell and the dictionary
                    // unchanged.
                    e.Handled = true;
                    CloseTextEditBox((TextBox)sender);
                    break;
            }

            // Parent's OnKeyDown method should handle the rest of the key processing.
            base.OnKeyDown(e);
        }

        private void CloseComboBox(ComboBox cb)
        {
            cb.SelectedIndexChanged -= new System.EventHandler(_inplaceComboBox_SelectedIndexChanged);
            _currentlyEditingIndex = -1;
            // Removing the editor makes Controls.Count 0, which Click and Leave read as "no edit
            // open".
            _lvAttributeValueList.Controls.Clear();
            cb.Dispose();
        }

        private void CloseTextEditBox(System.Windows.Forms.TextBox tb)
        {
            tb.KeyDown -= new KeyEventHandler(_inplaceEditBox_KeyDown);
            tb.Dispose();
            _currentlyEditingIndex = -1;
            _lvAttributeValueList.Controls.Clear();
        }

        private void CommitTextEditText(Control ctrl, ListViewItem lvi)
        {
            // If we get into here, we need to be sure to set the attribute value associated to = null.  Assuming this method is called from 
            // a Commit of some sort, it will be clear that we want to actually erase the value.
            if (ctrl.Text.Length == 0)
            {
                // An empty commit blanks the cell and stores null, so the initial value is shown
                // the next time the dialog is populated.
                lvi.SubItems[1].Text = null;
                _currentConstantList[(Specification.Descriptors.EventConstantAttributeDescriptor)lvi.Tag] = null;
            }
            else if (PassesReturnChecks((Specification.Descriptors.EventConstantAttributeDescriptor)lvi.Tag, ctrl.Text))
            {
                lvi.SubItems[1].Text = ctrl.Text;
                _currentConstantList[(Specification.Descriptors.EventConstantAttributeDescriptor)lvi.Tag] = ctrl.Text;
            }
        }

        // The parse and range checks of Return; text that fails them is not committed on Click or Leave either.
        private static bool PassesReturnChecks(Specification.Descriptors.EventConstantAttributeDescriptor eventConstant, string text)
        {
            if (eventConstant == null || eventConstant.DataTypeDescriptor == null || eventConstant.DataTypeDescriptor.GetType() == typeof(Obtanix.Sid.Descriptors.StringDescriptor))
                return true;
            var textValue = new Obtanix.Sid.TextValue(text);
            try
            {
                return eventConstant.DataTypeDescriptor.CanParse(textValue) && eventConstant.VerifyValueWithinRange(textValue);
            }
            catch (System.FormatException)
            {
                return false;
            }
        }

        private void _lvAttributeValueList_Leave(object sender, System.EventArgs e)
        {
            if (_lvAttributeValueList.Controls.Count > 0)
            {
                // Leave commits what the editor holds if it passes the parse and range checks of
                // the Return key; other text is dropped as the editor closes.
                CommitTextEditText(_lvAttributeValueList.Controls[0], _lvAttributeValueList.Items[_currentlyEditingIndex]);
                if (_lvAttributeValueList.Controls[0] is System.Windows.Forms.TextBox)
                    CloseTextEditBox((System.Windows.Forms.TextBox)_lvAttributeValueList.Controls[0]);
                else
                    CloseComboBox((System.Windows.Forms.ComboBox)_lvAttributeValueList.Controls[0]);
            }
        }

        private void _lvAttributeValueList_Click(object sender, System.EventArgs e)
        {
            if (_lvAttributeValueList.Controls.Count > 0)
            {
                CommitTextEditText(_lvAttributeValueList.Controls[0], _lvAttributeValueList.Items[_currentlyEditingIndex]);
                if (_lvAttributeValueList.Controls[0] is System.Windows.Forms.TextBox)
                    CloseTextEditBox((System.Windows.Forms.TextBox)_lvAttributeValueList.Controls[0]);
                else
                    CloseComboBox((System.Windows.Forms.ComboBox)_lvAttributeValueList.Controls[0]);
            }
        }

        /// <summary>
        /// Clean up any resources being used by the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method initializes all the components within this container.
        /// </summary>
        private void InitializeComponent()
        {
            this._lvAttributeValueList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.separator1 = new Separator();
            this._sbClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _lvAttributeValueList
            // 
            this._lvAttributeValueList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this._lvAttributeValueList.FullRowSelect = true;
            this._lvAttributeValueList.GridLines = true;
            this._lvAttributeValueList.Location = new System.Drawing.Point(12, 12);
            this._lvAttributeValueList.MultiSelect = false;
            this._lvAttributeValueList.Name = "_lvAttributeValueList";
            this._lvAttributeValueList.Size = new System.Drawing.Size(369, 221);
            this._lvAttributeValueList.TabIndex = 0;
            this._lvAttributeValueList.UseCompatibleStateImageBehavior = false;
            this._lvAttributeValueList.View = System.Windows.Forms.View.Details;
            this._lvAttributeValueList.DoubleClick += new System.EventHandler(this._lvAttributeValueList_DoubleClick);
            this._lvAttributeValueList.Leave += new System.EventHandler(this._lvAttributeValueList_Leave);
            this._lvAttributeValueList.Click += new System.EventHandler(this._lvAttributeValueList_Click);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Attribute";
            this.columnHeader1.Width = 171;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Value";
            this.columnHeader2.Width = 186;
            // 
            // separator1
            // 
            this.separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            this.separator1.Location = new System.Drawing.Point(13, 239);
            this.separator1.Name = "separator1";
            this.separator1.Size = new System.Drawing.Size(368, 14);
            this.separator1.TabIndex = 1;
            this.separator1.TabStop = false;
            // 
            // _sbClose
            // 
            this._sbClose.Location = new System.Drawing.Point(305, 259);
            this._sbClose.Name = "_sbClose";
            this._sbClose.Size = new System.Drawing.Size(75, 23);
            this._sbClose.TabIndex = 2;
            this._sbClose.Text = "Close";
            this._sbClose.UseVisualStyleBackColor = true;
            this._sbClose.Click += new System.EventHandler(this._sbClose_Click);
            // 
            // EventStatusConstantDefinition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(393, 294);
            this.Controls.Add(this._sbClose);
            this.Controls.Add(this.separator1);
            this.Controls.Add(this._lvAttributeValueList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventStatusConstantDefinition";
            this.Text = "Event Status Constant Definition";
            this.ResumeLayout(false);
        }
    }
}
