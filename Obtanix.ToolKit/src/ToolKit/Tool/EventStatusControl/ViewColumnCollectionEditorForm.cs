/*
 * Lets a user reorder and edit the columns of a ViewColumnCollection. The list box is bound
 * straight to the collection and shows each column's Text, the property grid edits the selected
 * column, and the arrow buttons move it. Each move goes through the collection's Move, then
 * UpdateListBox refreshes the binding and shifts its position so the moved column stays selected.
 */
namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    #region Using Directives

    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using Obtanix.ToolKit.Properties;

    #endregion

    public partial class ViewColumnCollectionEditorForm : Form
    {
        #region Data Members
        private ViewColumnCollection _columns;
        #endregion

        public ViewColumnCollectionEditorForm(ViewColumnCollection columns)
        {
            InitializeComponent();
            this.Icon = Resources.PropertiesIcon;

            this._columns = columns;
            this._listBox.DataSource = this._columns;
            this._listBox.DisplayMember = "Text";
        }

        #region Methods

        private void UpdateListBox(int selectedIndexIncrement)
        {
            CurrencyManager currencyManager = this.BindingContext[this._columns] as CurrencyManager;
            
            if (currencyManager != null)
            {
                currencyManager.Refresh();

                // Keeps the moved column selected: moving index 3 up calls Move(3, -1), the column
                // lands at 2, and the position goes from 3 to 2.
                currencyManager.Position += selectedIndexIncrement;
            }
        }

        #endregion

        #region Event Handlers

        private void ListBox_SelectedValueChanged(object sender, EventArgs e)
        {
            // Up is off at index 0 and down at the last index, matching the range Move accepts.
            this._moveUpButton.Enabled = 
                this._listBox.SelectedItem != null && this._listBox.SelectedIndex > 0;
          
            this._moveDownButton.Enabled = 
                this._listBox.SelectedItem != null &&
                this._listBox.SelectedIndex < this._listBox.Items.Count - 1;

                this._propertyGrid.SelectedObject = this._listBox.SelectedItem;
        }

        private void MoveUpButton_Click(object sender, EventArgs e)
        {
            // Move returns false when the target falls outside the list, and then nothing changes.
            if (!this._columns.Move(this._listBox.SelectedIndex, -1))
            {
                return;
            }

            this.UpdateListBox(-1);
        }

        private void MoveDownButton_Click(object sender, EventArgs e)
        {
            if(!this._columns.Move(this._listBox.SelectedIndex, 1))
            {
                return;
            }

            this.UpdateListBox(1);
        }

        #endregion
    }
}
