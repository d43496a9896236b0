/*
 * Edits the ordered security levels held in a spec document's SecurityDescriptors collection: a
 * list box shows them and a property grid edits the selected one. Each edit goes to the document
 * collection first, and the list box is then rebuilt from it by UpdateListBox, which puts the
 * previous selection back. The selection-change handler then loads the grid and sets the Up, Down
 * and Remove buttons. Initialize must run before any button is used, since every handler reads the
 * stored document, and each handler ends by setting the document's HasChanged flag.
 */
using System;
using System.Windows.Forms;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.Sid;

namespace Obtanix.SidBuilder
{
    internal partial class SecurityProtocolPanel : System.Windows.Forms.UserControl
    {
        public delegate void ItemAddedListener( IParameterDescriptor descriptor );

        private SidSpecDocument _sidSpecDocument;

        public SecurityProtocolPanel()
        {
            InitializeComponent();
        }

        public void Initialize( SidSpecDocument sidSpecDocument, ISidDocument sidDocument )
        {
            _sidSpecDocument = sidSpecDocument;

            _securityLevelsListBox.Items.Clear();

            _levelPropertyGrid.SelectedObject = null;

            UpdateListBox();
        }

        private void NotifyDataChanged()
        {
            _sidSpecDocument.HasChanged = true;
        }

        private void _securityLevelsListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if( _securityLevelsListBox.SelectedItem != null )
            {
                SecurityLevelDescriptor securityLevelDescriptor = (SecurityLevelDescriptor)_securityLevelsListBox.SelectedItem;
                _levelPropertyGrid.SelectedObject = securityLevelDescriptor;

                // Up is enabled unless the first item is selected and Down unless the last, so
                // MoveItem's target index stays within 0 to Count-1; with a single level both stay
                // off.
                _upButton.Enabled = ( _securityLevelsListBox.SelectedIndex != 0 ); // Not the first one...
                _downButton.Enabled = ( _securityLevelsListBox.SelectedIndex != _securityLevelsListBox.Items.Count - 1 ); // not last one...
                _removeButton.Enabled = true;
            }
            else
            {
                _levelPropertyGrid.SelectedObject = null;
                _upButton.Enabled = false;
                _downButton.Enabled = false;
                _removeButton.Enabled = false;
            }
            NotifyDataChanged();
        }

        private void _addButton_Click(object sender, System.EventArgs e)
        {
            AddSecurityLevel();
        }

        private void AddSecurityLevel()
        {
            // Names are tried as "Level N" from the list count plus one until no level in the
            // document uses it. Example: two levels named "Level 1" and "Level 3" start at 3, find
            // it taken, and settle on "Level 4".
            int count = _securityLevelsListBox.Items.Count + 1;
            string name;
            do
            {
                name = "Level " + count.ToString();
                foreach (SecurityLevelDescriptor securityLevelDescriptor in _sidSpecDocument.SecurityDescriptors)
                {
                    if (securityLevelDescriptor.Name.Equals(name))
                    {
                        name = null;
                        break;
                    }
                }
                count++;
            } while (name == null);

            SecurityLevelDescriptor newDescriptor = new SecurityLevelDescriptor(_securityLevelsListBox.Items.Count + 1, name);

            _sidSpecDocument.SecurityDescriptors.Add(newDescriptor);

            _securityLevelsListBox.Items.Add(newDescriptor);
            // Selecting the new last item raises SelectedIndexChanged, which shows it in the grid
            // and sets the buttons.
            _securityLevelsListBox.SetSelected(_securityLevelsListBox.Items.Count - 1, true);

            NotifyDataChanged();
        }

        private void _removeButton_Click(object sender, System.EventArgs e)
        {
            _sidSpecDocument.SecurityDescriptors.Remove( (SecurityLevelDescriptor) _securityLevelsListBox.SelectedItem );

            // The index is read before the rebuild so the same position can be selected
            // afterwards.
            int removeIndex = _securityLevelsListBox.SelectedIndex;
            _securityLevelsListBox.SelectedItem = null;

            UpdateListBox();

            // Example: removing index 2 of three levels leaves two, so index 1 is selected;
            // removing the only level gives -1, which clears the selection.
            if (removeIndex >= _securityLevelsListBox.Items.Count)
            {
                _securityLevelsListBox.SelectedIndex = _securityLevelsListBox.Items.Count - 1;    // select the item just before it.
            }
            else
            {
                _securityLevelsListBox.SelectedIndex = removeIndex;
            }
            NotifyDataChanged();
        }

        private void UpdateListBox()
        {
            // Rebuilding makes the list re-read each level's display text, which a renamed level
            // needs, and follows the document order after a move; the old selection is set back by
            // reference.
            object lastSelectedItem = _securityLevelsListBox.SelectedItem;

            _securityLevelsListBox.Items.Clear();
            foreach (SecurityLevelDescriptor securityLevelDescriptor in _sidSpecDocument.SecurityDescriptors)
            {
                _securityLevelsListBox.Items.Add(securityLevelDescriptor);
            }

            _securityLevelsListBox.SelectedItem = lastSelectedItem;
        }

        private void _levelPropertyGrid_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            // Only a Name change alters the list text, so edits to other properties skip the
            // rebuild.
            if (e.ChangedItem.Label.Equals("Name"))
            {
                UpdateListBox();
            }
            NotifyDataChanged();
        }

        private void _upButton_Click(object sender, System.EventArgs e)
        {
            MoveItem( _securityLevelsListBox.SelectedIndex - 1 );
        }

        private void _downButton_Click(object sender, System.EventArgs e)
        {
            MoveItem(_securityLevelsListBox.SelectedIndex + 1);
        }

        private void MoveItem( int insertIndex )
        {
            SecurityLevelDescriptor itemToMove = (SecurityLevelDescriptor)_securityLevelsListBox.SelectedItem;

            // The document collection decides the new order; rebuilding the list and reselecting
            // the moved item by reference puts the selection at its new position.
            _sidSpecDocument.SecurityDescriptors.Move(itemToMove, insertIndex);

            UpdateListBox();

            NotifyDataChanged();
        }
    }
}
