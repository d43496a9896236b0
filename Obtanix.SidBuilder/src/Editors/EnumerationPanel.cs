/*
 * A user control that lets the user pick, create and edit the enumeration an enumerated integer
 * data type uses. It lists every EnumerationDescriptor from the document, and the list selection
 * becomes the Enumeration of _descriptor, which Descriptor returns. When the panel is given a
 * plain IntegerDescriptor, it builds an EnumeratedIntegerDescriptor with the same size and
 * signedness, but only once an enumeration exists, either at construction or through New. New
 * creates a uniquely named empty enumeration, adds it to the document, opens the editor on it and
 * raises EnumerationAdded. Edit shows EnumerationEditorForm modally, then rebuilds the list so
 * changed names redisplay.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Obtanix.Sid.Descriptors;

using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using EnumerationDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumerationDescriptor;
using EnumeratedIntegerDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;

namespace Obtanix.SidBuilder.Editors
{
	/// <summary>
	/// Panel for selecting and editing the enumeration of an enumerated integer.
	/// </summary>
	class EnumerationPanel : System.Windows.Forms.UserControl, IDataTypeDescriptorPanel
    {
        /// <summary>
        /// Stays null for a plain integer descriptor while the document has no enumerations;
        /// Descriptor returns it as is.
        /// </summary>
        private EnumeratedIntegerDescriptor _descriptor;
        private IDataTypeDescriptor _dataTypeDesc;
        private SidSpecDocument _sidSpecDocument;
        #region Event Handlers

        /// <summary>
        /// Raised after New has created, selected and opened the editor on the new enumeration.
        /// </summary>
        public event EventHandler EnumerationAdded;

        #endregion

        private System.Windows.Forms.Button _newButton;
        private System.Windows.Forms.Button _editButton;
        private System.Windows.Forms.ListBox _enumsListBox;
        private System.Windows.Forms.Label label1;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public EnumerationPanel(IDataTypeDescriptor descriptor, SidSpecDocument sidSpecDocument)
        {
            InitializeComponent();

            _sidSpecDocument = sidSpecDocument;
            _dataTypeDesc = descriptor;

            foreach (EnumerationDescriptor desc in _sidSpecDocument.EnumerationDescriptors.Values)
            {
                _enumsListBox.Items.Add(desc);
            }

            if (_dataTypeDesc is EnumeratedIntegerDescriptor)
            {
                _descriptor = (EnumeratedIntegerDescriptor)_dataTypeDesc;
                _enumsListBox.SelectedItem = _descriptor.Enumeration;
            }
            else if (_dataTypeDesc is IntegerDescriptor)
            {
                if (_sidSpecDocument.EnumerationDescriptors.Count > 0)
                {
                    // _descriptor is created before the selection is set because the selection
                    // handler writes into it. SelectedItem is still null when passed here, and the
                    // enumeration at index 0 is assigned through that handler.
                    _descriptor = new EnumeratedIntegerDescriptor(((IntegerDescriptor)_dataTypeDesc).Size, (EnumerationDescriptor)_enumsListBox.SelectedItem, ((IntegerDescriptor)_dataTypeDesc).IsSigned);
                    _enumsListBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Descriptor
        /// </summary>
        public IDataTypeDescriptor Descriptor
        {
            get { return _descriptor; }
        }


        #region Events

        private void _enumsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Dereferences _descriptor, so it relies on _descriptor having been created before any
            // selection change.
            _descriptor.Enumeration = (EnumerationDescriptor)_enumsListBox.SelectedItem;

            // Edit is available only while an enumeration is selected, since the editor opens
            // _descriptor.Enumeration.
            this._editButton.Enabled = _enumsListBox.SelectedItem != null;
        }

        /// <summary>
        /// Press 'New' button.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void _newButton_Click(object sender, System.EventArgs e)
        {
            EnumerationDescriptor desc = CreateNewEnumeration();

            if (_descriptor == null)
            {
                // For a plain integer with no enumeration until now, the enumerated descriptor is
                // built here around the new enumeration.
                _descriptor = new EnumeratedIntegerDescriptor(((IntegerDescriptor)_dataTypeDesc).Size, desc, ((IntegerDescriptor)_dataTypeDesc).IsSigned);
            }

            _enumsListBox.Items.Add(desc);
            // Selecting the new entry makes it _descriptor.Enumeration and enables Edit, which
            // PerformClick needs in order to open the editor on it.
            _enumsListBox.SelectedItem = desc;

            _editButton.PerformClick();

            if (EnumerationAdded != null)
            {
                EnumerationAdded(this, EventArgs.Empty);
            }
        }

        private void _editButton_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog after ShowDialog returns, because closing a
            // modally shown form does not dispose it.
            Form editorForm = new EnumerationEditorForm(_descriptor.Enumeration, _sidSpecDocument);
            using (editorForm)
            {
                editorForm.ShowDialog(this);
            }

            // refresh the EnumerationDescriptors listbox in case the user made changes
            object[] items = new object[_enumsListBox.Items.Count];
            // Removing and re-adding the same objects makes the list box redraw each entry's text,
            // for example after a rename. The selection is captured first because Clear resets it.
            _enumsListBox.Items.CopyTo(items, 0);
            EnumerationDescriptor selected = _descriptor.Enumeration;
            _enumsListBox.Items.Clear();
            _enumsListBox.Items.AddRange(items);
            _enumsListBox.SelectedItem = selected;
        }
        #endregion



        #region Private Methods

        /// <summary>
        /// Creates a new enumerated list.
        /// </summary>
        private EnumerationDescriptor CreateNewEnumeration()
        {
            // Tries "Enum 0", "Enum 1" and so on until no existing key has that DisplayName; with
            // "Enum 0" taken it picks "Enum 1".
            int i = 0;
            string newEnumName = "Enum " + i;
            while (!IsValidName(newEnumName))
            {
                ++i;
                newEnumName = "Enum " + i;
            }

            // The new enumeration starts with an empty element dictionary and is stored in the
            // document under its own Name.
            EnumerationDescriptor elemDesc = new EnumerationDescriptor(newEnumName, new System.Collections.Specialized.ListDictionary());
            _sidSpecDocument.EnumerationDescriptors.Add(elemDesc.Name, elemDesc);

            NotifyDataChanged();

            return elemDesc;
        }



        /// <summary>
        /// Determines if the specified string is a valid.
        /// </summary>
        /// <param name="enumName">Name of the enumeration.</param>
        /// <returns>True if the string is valid, else false.</returns>
        private bool IsValidName(string enumName)
        {
            // Compares against each key's DisplayName by exact string equality.
            foreach (ParameterName key in _sidSpecDocument.EnumerationDescriptors.Keys)
            {
                if (key.DisplayName.Equals(enumName))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion




        /// <summary>
        /// Updates the dirty flag in the document.
        /// </summary>
        private void NotifyDataChanged()
        {
            _sidSpecDocument.HasChanged = true;
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._newButton = new System.Windows.Forms.Button();
            this._editButton = new System.Windows.Forms.Button();
            this._enumsListBox = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _newButton
            // 
            this._newButton.Location = new System.Drawing.Point(227, 33);
            this._newButton.Name = "_newButton";
            this._newButton.Size = new System.Drawing.Size(75, 23);
            this._newButton.TabIndex = 0;
            this._newButton.Text = "&New...";
            this._newButton.UseVisualStyleBackColor = true;
            this._newButton.Click += new System.EventHandler(this._newButton_Click);
            // 
            // _editButton
            // 
            this._editButton.Enabled = false;
            this._editButton.Location = new System.Drawing.Point(227, 62);
            this._editButton.Name = "_editButton";
            this._editButton.Size = new System.Drawing.Size(75, 23);
            this._editButton.TabIndex = 2;
            this._editButton.Text = "&Edit...";
            this._editButton.UseVisualStyleBackColor = true;
            this._editButton.Click += new System.EventHandler(this._editButton_Click);
            // 
            // _enumsListBox
            // 
            this._enumsListBox.FormattingEnabled = true;
            this._enumsListBox.Location = new System.Drawing.Point(15, 33);
            this._enumsListBox.Name = "_enumsListBox";
            this._enumsListBox.Size = new System.Drawing.Size(206, 290);
            this._enumsListBox.TabIndex = 3;
            this._enumsListBox.SelectedIndexChanged += new System.EventHandler(this._enumsListBox_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(151, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Select the enumeration to use:";
            // 
            // EnumerationPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this._enumsListBox);
            this.Controls.Add(this._editButton);
            this.Controls.Add(this._newButton);
            this.Name = "EnumerationPanel";
            this.Size = new System.Drawing.Size(315, 325);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
