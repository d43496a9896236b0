/*
 * A modal dialog that edits one enumeration descriptor: its name, its elements (value and user
 * name) and its else text. The list view shows one row per element plus a fixed "Else" row. Each
 * element row stores its dictionary key in the item's Name, which links the selected row back to
 * _descriptor.Elements for the property grid. Grid edits, the Add and Delete buttons, and leaving
 * the name box all write directly into the descriptor and the document's enumeration dictionary. A
 * value or user name that clashes with another element is rejected and rolled back. Every accepted
 * change sets the document's HasChanged flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using EnumerationDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumerationDescriptor;

namespace Obtanix.SidBuilder.Editors
{
    /// <summary>
    /// Summary description for EnumerationEditorForm.
    /// </summary>
    internal class EnumerationEditorForm : System.Windows.Forms.Form
    {
        #region Private data members

        /// <summary>
        /// The EnumerationDescriptor this form is editting.
        /// </summary>
        private EnumerationDescriptor _descriptor;

        /// <summary>
        /// The SidSpecDocument <see cref="Document"/>.
        /// </summary>
        private SidSpecDocument _sidSpecDocument;

        /// <summary>
        /// Element that represents the else element of an enumeration.
        /// This is not part of the values dictionary.
        /// </summary>
        private readonly ElseElement _elseElement;

        #endregion

        private System.Windows.Forms.Panel _bottomPanel;
        private System.Windows.Forms.Button _closeButton;
        private System.Windows.Forms.Panel _centerPanel;
        private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
        private System.Windows.Forms.Splitter _splitter1;
        private System.Windows.Forms.Panel _panel2;
        private System.Windows.Forms.Button _deleteButton;
        private System.Windows.Forms.Button _addButton;
        private System.Windows.Forms.Panel _topPanel;
        private System.Windows.Forms.TextBox _enumNameTextBox;
        private System.Windows.Forms.Label _label1;
        private System.Windows.Forms.Panel _panel1;
        private Separator _separator1;
        private System.Windows.Forms.ListView _enumListView;
        private System.Windows.Forms.ColumnHeader _valueColumnHeader;
        private System.Windows.Forms.ColumnHeader _nameColumnHeader;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components = null;

        /// <summary>
        /// EnumerationEditorForm constructor.
        /// </summary>
        /// <param name="descriptor">EnumerationDescriptor to be edited.</param>
        /// <param name="sidSpecDocument">Specification document holding the existing EnumerationDescriptors. Used to validate enumeration name.</param>
        public EnumerationEditorForm(EnumerationDescriptor descriptor, Specification.SidSpecDocument sidSpecDocument)
        {
            // The controls must exist before the lines below fill the name box, the grid and the
            // list view.
            InitializeComponent();

            _descriptor = descriptor;
            _sidSpecDocument = sidSpecDocument;

            // create Else element instance
            _elseElement = new EnumerationEditorForm.ElseElement(_descriptor.ElseText);

            _enumNameTextBox.Text = _descriptor.Name.DisplayName;

            _itemPropertyGrid.SelectedObject = null;

            // The designer sets Sorting to Ascending, so this comparer orders rows by column 0
            // (the value): numbers sort as integers, and the "Else" row is compared as text.
            _enumListView.ListViewItemSorter = new ListViewItemComparer();

            // This must run after _descriptor and _elseElement are assigned, because it reads both
            // to build the rows.
            PopulateListView();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only an explicit Dispose of a form that is not yet disposed releases the designer
            // container.
            if( !this.IsDisposed && disposing )
            {
                if( _components != null )
                    _components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._bottomPanel = new System.Windows.Forms.Panel();
            this._separator1 = new Obtanix.SidBuilder.Editors.Separator();
            this._closeButton = new System.Windows.Forms.Button();
            this._centerPanel = new System.Windows.Forms.Panel();
            this._panel1 = new System.Windows.Forms.Panel();
            this._enumListView = new System.Windows.Forms.ListView();
            this._valueColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._panel2 = new System.Windows.Forms.Panel();
            this._deleteButton = new System.Windows.Forms.Button();
            this._addButton = new System.Windows.Forms.Button();
            this._splitter1 = new System.Windows.Forms.Splitter();
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this._topPanel = new System.Windows.Forms.Panel();
            this._enumNameTextBox = new System.Windows.Forms.TextBox();
            this._label1 = new System.Windows.Forms.Label();
            this._bottomPanel.SuspendLayout();
            this._centerPanel.SuspendLayout();
            this._panel1.SuspendLayout();
            this._panel2.SuspendLayout();
            this._topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _bottomPanel
            // 
            this._bottomPanel.Controls.Add(this._separator1);
            this._bottomPanel.Controls.Add(this._closeButton);
            this._bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._bottomPanel.Location = new System.Drawing.Point(0, 379);
            this._bottomPanel.Name = "_bottomPanel";
            this._bottomPanel.Size = new System.Drawing.Size(473, 44);
            this._bottomPanel.TabIndex = 28;
            // 
            // _separator1
            // 
            this._separator1.Dock = System.Windows.Forms.DockStyle.Top;
            this._separator1.Location = new System.Drawing.Point(0, 0);
            this._separator1.Name = "separator1";
            this._separator1.Size = new System.Drawing.Size(473, 4);
            this._separator1.TabIndex = 1;
            this._separator1.TabStop = false;
            // 
            // _closeButton
            // 
            this._closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Location = new System.Drawing.Point(386, 10);
            this._closeButton.Name = "_closeButton";
            this._closeButton.Size = new System.Drawing.Size(75, 23);
            this._closeButton.TabIndex = 0;
            this._closeButton.Text = "&Close";
            // 
            // _centerPanel
            // 
            this._centerPanel.Controls.Add(this._panel1);
            this._centerPanel.Controls.Add(this._splitter1);
            this._centerPanel.Controls.Add(this._itemPropertyGrid);
            this._centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._centerPanel.Location = new System.Drawing.Point(0, 38);
            this._centerPanel.Name = "_centerPanel";
            this._centerPanel.Size = new System.Drawing.Size(473, 341);
            this._centerPanel.TabIndex = 29;
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this._enumListView);
            this._panel1.Controls.Add(this._panel2);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._panel1.Location = new System.Drawing.Point(0, 0);
            this._panel1.Name = "panel1";
            this._panel1.Size = new System.Drawing.Size(269, 341);
            this._panel1.TabIndex = 32;
            // 
            // _enumListView
            // 
            this._enumListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._valueColumnHeader,
            this._nameColumnHeader});
            this._enumListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._enumListView.FullRowSelect = true;
            this._enumListView.GridLines = true;
            this._enumListView.HideSelection = false;
            this._enumListView.Location = new System.Drawing.Point(0, 0);
            this._enumListView.MultiSelect = false;
            this._enumListView.Name = "_enumListView";
            this._enumListView.ShowGroups = false;
            this._enumListView.Size = new System.Drawing.Size(269, 302);
            this._enumListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this._enumListView.TabIndex = 33;
            this._enumListView.UseCompatibleStateImageBehavior = false;
            this._enumListView.View = System.Windows.Forms.View.Details;
            this._enumListView.SelectedIndexChanged += new System.EventHandler(this._enumListView_SelectedIndexChanged);
            this._enumListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this._enumListView_ColumnClick);
            // 
            // _valueColumnHeader
            // 
            this._valueColumnHeader.Text = "Value";
            this._valueColumnHeader.Width = 43;
            // 
            // _nameColumnHeader
            // 
            this._nameColumnHeader.Text = "UserName";
            this._nameColumnHeader.Width = 208;
            // 
            // _panel2
            // 
            this._panel2.Controls.Add(this._deleteButton);
            this._panel2.Controls.Add(this._addButton);
            this._panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panel2.Location = new System.Drawing.Point(0, 302);
            this._panel2.Name = "panel2";
            this._panel2.Size = new System.Drawing.Size(269, 39);
            this._panel2.TabIndex = 31;
            // 
            // _deleteButton
            // 
            this._deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.None)));
            this._deleteButton.Enabled = false;
            this._deleteButton.Location = new System.Drawing.Point(139, 7);
            this._deleteButton.Name = "_deleteButton";
            this._deleteButton.Size = new System.Drawing.Size(75, 23);
            this._deleteButton.TabIndex = 1;
            this._deleteButton.Text = "&Delete";
            this._deleteButton.UseVisualStyleBackColor = true;
            this._deleteButton.Click += new System.EventHandler(this._deleteButton_Click);
            // 
            // _addButton
            // 
            this._addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.None)));
            this._addButton.Location = new System.Drawing.Point(58, 7);
            this._addButton.Name = "_addButton";
            this._addButton.Size = new System.Drawing.Size(75, 23);
            this._addButton.TabIndex = 0;
            this._addButton.Text = "&Add";
            this._addButton.UseVisualStyleBackColor = true;
            this._addButton.Click += new System.EventHandler(this._addButton_Click);
            // 
            // _splitter1
            // 
            this._splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this._splitter1.Location = new System.Drawing.Point(269, 0);
            this._splitter1.Name = "splitter1";
            this._splitter1.Size = new System.Drawing.Size(4, 341);
            this._splitter1.TabIndex = 30;
            this._splitter1.TabStop = false;
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
            this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._itemPropertyGrid.Location = new System.Drawing.Point(273, 0);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this._itemPropertyGrid.Size = new System.Drawing.Size(200, 341);
            this._itemPropertyGrid.TabIndex = 27;
            this._itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);
            // 
            // _topPanel
            // 
            this._topPanel.Controls.Add(this._enumNameTextBox);
            this._topPanel.Controls.Add(this._label1);
            this._topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._topPanel.Location = new System.Drawing.Point(0, 0);
            this._topPanel.Name = "_topPanel";
            this._topPanel.Size = new System.Drawing.Size(473, 38);
            this._topPanel.TabIndex = 33;
            // 
            // _enumNameTextBox
            // 
            this._enumNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._enumNameTextBox.Location = new System.Drawing.Point(115, 9);
            this._enumNameTextBox.Name = "_enumNameTextBox";
            this._enumNameTextBox.Size = new System.Drawing.Size(352, 20);
            this._enumNameTextBox.TabIndex = 1;
            this._enumNameTextBox.Leave += new System.EventHandler(this._enumNameTextBox_Leave);
            // 
            // _label1
            // 
            this._label1.AutoSize = true;
            this._label1.Location = new System.Drawing.Point(9, 12);
            this._label1.Name = "label1";
            this._label1.Size = new System.Drawing.Size(100, 13);
            this._label1.TabIndex = 0;
            this._label1.Text = "Enumeration Name:";
            // 
            // EnumerationEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(473, 423);
            this.ControlBox = false;
            this.Controls.Add(this._centerPanel);
            this.Controls.Add(this._bottomPanel);
            this.Controls.Add(this._topPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnumerationEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enumeration Editor";
            this._bottomPanel.ResumeLayout(false);
            this._centerPanel.ResumeLayout(false);
            this._panel1.ResumeLayout(false);
            this._panel2.ResumeLayout(false);
            this._topPanel.ResumeLayout(false);
            this._topPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Fills the list view.
        /// </summary>
        private void PopulateListView()
        {
            try
            {
                // BeginUpdate suppresses redraw while the rows are rebuilt; the finally block
                // makes EndUpdate run even if adding a row throws.
                _enumListView.BeginUpdate();
                _enumListView.Items.Clear();

                foreach (EnumerationDescriptor.EnumerationElement element in _descriptor.Elements.Values)
                {
                    AddListViewItem(element.Value.ToString(), element.Name, element.UserName);
                }

                // The else row is added last with an empty Name, so it matches no key in Elements;
                // it is recognised by its "Else" value text instead.
                AddListViewItem(_elseElement.Value, String.Empty, _elseElement.Text);
            }
            finally
            {
                _enumListView.EndUpdate();
            }
        }

        
        /// <summary>
        /// Adds a row whose first cell is the value text and whose second cell is the user name.
        /// The element's key is stored in the item's Name so handlers can find the element in
        /// _descriptor.Elements. The new row is marked selected.
        /// </summary>
        private void AddListViewItem(string value, string name, string userName)
        {
            ListViewItem lvi = new ListViewItem(new string[] { value, userName });
            lvi.Name = name;
            _enumListView.Items.Add(lvi);

            lvi.Selected = true;
        }

        /// <summary>
        /// Flags whether the else element is selected.
        /// </summary>
        private bool IsElseElementSelected
        {
            // Compares the first cell of the first selected row with "Else". Because it indexes
            // SelectedItems[0], it needs at least one selected row. Element rows always hold
            // integer text, so only the else row can match.
            get { return _enumListView.SelectedItems[0].SubItems[0].Text.Equals(_elseElement.Value); }
        }


        /// <summary>
        /// Determines if the specified element name is valid.
        /// This checks if the name exists as a key in the dictionary.
        /// </summary>
        /// <param name="elementName">Name of the EnumerationElement.</param>
        /// <returns>true if name is valid, else false.</returns>
        private bool IsValidName(string elementName)
        {
            // The element's Name is its key in Elements, so a name is valid exactly when no
            // element is stored under it.
            return !(_descriptor.Elements.ContainsKey(elementName));
        }

        /// <summary>
        /// Determines if the specified element UserName is valid.
        /// This checks if the name is uniquely used within the enumeration list.
        /// </summary>
        /// <param name="elementUserName">The UserName of the EnumerationElement.</param>
        /// <param name="excludeElement">An EnumerationElement to exclude from the search.</param>
        /// <returns>true if name is valid, else false.</returns>
        private bool IsValidUserName(string elementUserName, EnumerationDescriptor.EnumerationElement excludeElement)
        {
            // Passing null as excludeElement checks the name against every element; passing an
            // element lets that element keep its own user name.
            foreach (EnumerationDescriptor.EnumerationElement element in _descriptor.Elements.Values)
            {
                if (element.UserName.Equals(elementUserName) && element != excludeElement)
                {
                    return false;
                }
            }

            // The else text also counts as a taken user name, unless the else row is the selected
            // row, which is the case while the else text itself is being edited.
            // IsElseElementSelected is only evaluated when the texts match, so a selection is
            // needed only then.
            if (_elseElement.Text.Equals(elementUserName) && !IsElseElementSelected)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the specified enumeration name is valid.
        /// This checks if the name exists as a key in the EnumerationDescriptors collection.
        /// </summary>
        /// <param name="newName">Name of the EnumerationDescriptor.</param>
        /// <returns>true if name is valid, else false.</returns>
        private bool IsValidEnumName(ParameterName newName)
        {
            // Scans every key with ParameterName.Equals and returns true only when none equals
            // newName.
            foreach (ParameterName name in _sidSpecDocument.EnumerationDescriptors.Keys)
            {
                if (name.Equals(newName))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Determines if the specified value is valid.
        /// </summary>
        /// <param name="value">Value of the EnumerationElement.</param>
        /// <returns>true if value is valid, else false.</returns>
        private bool IsValidValue(Int32 value)
        {
            // A value is taken if any element holds it. The else row has no numeric value, so it
            // never blocks one.
            foreach (EnumerationDescriptor.EnumerationElement element in _descriptor.Elements.Values)
            {
                if (element.Value == value)
                {
                    return false;
                }

            }
            return true;
        }

        private void _enumListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Delete is enabled only for a single selected ordinary row; the else row cannot be
            // deleted. The && guard reaches IsElseElementSelected only when exactly one row is
            // selected.
            _deleteButton.Enabled = _enumListView.SelectedItems.Count == 1 && !IsElseElementSelected;

            if (_enumListView.SelectedItems.Count == 0)
            {
                _itemPropertyGrid.SelectedObject = null;
                return;
            }

            if (IsElseElementSelected)
            {
                _itemPropertyGrid.SelectedObject = _elseElement;
                return;
            }

            // The row's Name is the element's key, so the grid edits the element object stored in
            // Elements rather than a copy of it.
            _itemPropertyGrid.SelectedObject = _descriptor.Elements[_enumListView.SelectedItems[0].Name];
        }

        private void _enumListView_ColumnClick(object o, ColumnClickEventArgs e)
        {
            // Assigning a new sorter re-sorts the list by the clicked column; the order stays
            // ascending.
            _enumListView.ListViewItemSorter = new ListViewItemComparer(e.Column);
        }

        private void _deleteButton_Click(object sender, EventArgs e)
        {
            if(_enumListView.SelectedItems.Count == 0) return;

            // The element is removed by its key before its row. The Delete button is disabled on
            // the else row, whose empty Name is not a key.
            _descriptor.Elements.Remove(_enumListView.SelectedItems[0].Name);
            int oldIndex = _enumListView.SelectedIndices[0];

            _enumListView.Items.RemoveAt(oldIndex);
            if (_enumListView.Items.Count > 0)
            {
                // Selects the row that moved into the removed slot, or the new last row. For
                // example, deleting index 3 of 4 rows leaves 3 rows, and Math.Min(3, 2) selects
                // index 2.
                _enumListView.Items[Math.Min(oldIndex, _enumListView.Items.Count - 1)].Selected = true;
            }
            // The selection changed above, so the Delete button's state is recomputed by the same
            // rule as the selection handler.
            _deleteButton.Enabled = _enumListView.SelectedItems.Count == 1 && !IsElseElementSelected;

            NotifyDataChanged();
        }

        private void _addButton_Click(object sender, EventArgs e)
        {
            int i = 0;
            string name = "Element " + i;
            // Tries "Element 0", "Element 1" and so on until the text is neither a key nor a user
            // name in use. With "Element 0" and "Element 1" taken, the new element is "Element 2".
            while (!IsValidName(name) || !IsValidUserName(name, null))
            {
                ++i;
                name = "Element " + i;
            }

            int value = 0;
            // Picks the smallest non-negative value no element holds; with 0, 1 and 3 present it
            // yields 2.
            while (!IsValidValue(value))
            {
                ++value;
            }

            // The generated text serves as both the key and the user name of the new element.
            EnumerationDescriptor.EnumerationElement newElement = new EnumerationDescriptor.EnumerationElement(name, value, name, true);
            // Keyed by Name, which matches the Name the new list row stores.
            _descriptor.Elements.Add(newElement.Name, newElement);

            AddListViewItem(newElement.Value.ToString(), newElement.Name, newElement.UserName);

            NotifyDataChanged();
        }

        /// <summary>
        /// Processes the PropertyGrid.PropertyValueChanged event.
        /// Checks Value and UserName for uniqueness.
        /// </summary>
        /// <param name="s">Sender.</param>
        /// <param name="e">Event Args.</param>
        private void _itemPropertyGrid_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            // The else row's grid shows an ElseElement, whose only public property is Text, so
            // this branch handles edits to the else text.
            if (IsElseElementSelected && e.ChangedItem.Label.Equals("Text"))
            {
                if (!IsValidUserName((string)e.ChangedItem.Value, null))
                {
                    MessageBox.Show(this, "Else text cannot be the same as the UserName of another element.", "Information", 
                                                                MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // The grid has already written the new text into _elseElement, so the old text
                    // is put back and the grid refreshed to show it.
                    _elseElement.Text = (string)e.OldValue;
                    _itemPropertyGrid.Refresh();
                    return;
                }

                // something has to trigger the ElseText property change, so it is done here
                _descriptor.ElseText = _elseElement.Text;
                // Updates the else row's second column, then re-sorts, since the active sort
                // column may be the one that changed.
                _enumListView.SelectedItems[0].SubItems[1].Text = _elseElement.Text;
                _enumListView.Sort();

                NotifyDataChanged();
                return;
            }

            // The grid has already applied the change to this element object; the checks below
            // only decide whether to keep it or restore OldValue.
            EnumerationDescriptor.EnumerationElement element = _descriptor.Elements[_enumListView.SelectedItems[0].Name];

            // check UserName uniqueness
            if (e.ChangedItem.Label.Equals("UserName"))
            {
                // Passing the element itself as excludeElement lets it keep its current user name
                // without counting as a clash.
                if (!IsValidUserName((string)e.ChangedItem.Value, element))
                {
                    MessageBox.Show(this, "The UserName cannot be the same as the UserName of another element or the Else text.", "Information", 
                                                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Restores the previous user name on the element and refreshes the grid so it
                    // shows the restored text.
                    element.UserName = (string)e.OldValue;
                    _itemPropertyGrid.Refresh();
                    return;
                }

                _enumListView.SelectedItems[0].SubItems[1].Text = element.UserName;
                _enumListView.Sort();
            }
            else if (e.ChangedItem.Label.Equals("Value"))
            {
                // check Value uniqueness
                foreach (EnumerationDescriptor.EnumerationElement e2 in _descriptor.Elements.Values)
                {
                    // A clash with any other element reverts the change. For example, changing 2
                    // to 5 while another element holds 5 restores 2.
                    if (e2.Value == (int) e.ChangedItem.Value && e2 != element)
                    {
                        MessageBox.Show(this, "The Value: " + e.ChangedItem.Value + " is already assigned.", "Information", 
                                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        element.Value = (int) e.OldValue;
                        _itemPropertyGrid.Refresh();
                        return;
                    }
                }

                // Copies the accepted value into the first column and re-sorts, since the value
                // column may be the sort key.
                _enumListView.SelectedItems[0].SubItems[0].Text = element.Value.ToString();
                _enumListView.Sort();
            }

            // Reached for accepted UserName and Value changes and for any other property of the
            // element, which is kept without a check.
            NotifyDataChanged();
        }


        private void _enumNameTextBox_Leave(object sender, EventArgs e)
        {
            // An empty name is refused, and the box is reset to the current display name.
            if (String.IsNullOrEmpty(_enumNameTextBox.Text))
            {
                MessageBox.Show(this, "Enumeration name cannot be empty.", "Information", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                _enumNameTextBox.Text = _descriptor.Name.DisplayName;
                return;
            }

            ParameterName newName = new ParameterName(_enumNameTextBox.Text);

            // Leaving the box with the current name unchanged touches neither the document nor the
            // HasChanged flag.
            if (_descriptor.Name.Equals(newName)) // name did not change, do nothing
                return;

            if (!IsValidEnumName(newName))
            {
                MessageBox.Show(this, "Enumeration name already exists.", "Information", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                _enumNameTextBox.Text = _descriptor.Name.DisplayName;
                return;
            }

            // The descriptor is added under the new key before the old key is removed, so it is
            // never absent from the dictionary. Its Name is updated last to match the new key.
            _sidSpecDocument.EnumerationDescriptors.Add(newName, _descriptor);
            _sidSpecDocument.EnumerationDescriptors.Remove(_descriptor.Name);
            _descriptor.Name = newName;

            NotifyDataChanged();
        }


        /// <summary>
        /// Notifies main form that the specification document has changed.
        /// </summary>
        private void NotifyDataChanged()
        {
            // Every accepted edit in this form calls this method to set the document's HasChanged
            // flag.
            _sidSpecDocument.HasChanged = true;
        }


        /// <summary>
        /// Class to hold the else element of an enumeration.
        /// </summary>
        private class ElseElement
        {
            /// <summary>Holds the else text.</summary>
            private string _text = String.Empty;

            /// <summary>Constructor.</summary>
            internal ElseElement(string text) 
            {
                // Starts from the descriptor's ElseText. Later edits stay here until the grid
                // handler copies them back into the descriptor.
                _text = text;
            }

            #region Properties

            /// <summary>
            /// Value shown for the element.
            /// </summary>
            internal string Value
            {
                // The fixed text "Else" is what identifies the else row in the list view. Because
                // it is internal, the property grid shows only Text.
                get { return "Else"; }
            }


            /// <summary>
            /// Element description.
            /// </summary>
            [Description("The text displayed in the tool for any enumeration values that are not specified.")]
            public string Text
            {
                get { return _text; }
                // Written by the property grid when the user edits the else text, and by the grid
                // handler when it reverts a clash.
                set { _text = value; }
            }

            #endregion
        }
    }
}
