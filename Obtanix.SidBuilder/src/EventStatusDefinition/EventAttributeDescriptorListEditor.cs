/*
 * Modal editor for a list of EventAttributeDescriptor entries: a list box holds the entries, a
 * property grid edits the selected one, and buttons add, remove and reorder them. Adds, removals
 * and property edits of constant entries are passed to an IEventStatusDetail service, reached
 * through the site that EventAttributeDescriptorListSelector hands in. The list box is the working
 * copy until the form closes. OnClosing then copies it into CurrentList, which the selector
 * returns as the property's new value.
 */
using System;
using System.Collections.Generic       ;
using System.ComponentModel            ;
using System.Drawing.Design            ;
using System.Windows.Forms             ;
using System.Windows.Forms.Design      ;
using Obtanix.SidBuilder.Specification.Descriptors;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
   public partial class EventAttributeDescriptorListEditor : Form
   {
      private List<EventAttributeDescriptor> _currentList;

      public EventAttributeDescriptorListEditor(List<EventAttributeDescriptor> eventDescriptorList, ISite site)
      {
         InitializeComponent();
         // Setting Site makes the form's GetService calls resolve through the host, and the
         // IEventStatusDetail lookups below rely on that.
         Site              = site;
         _objectProperty.Site = site;
         // The list box stores the caller's descriptor instances themselves, so edits in the
         // property grid change those objects in place.
         foreach(EventAttributeDescriptor entry in eventDescriptorList)
         {
            _lbObjectList.Items.Add(entry);
         }
         EnableButtons();
      }

      public List<EventAttributeDescriptor> CurrentList
      {
         get { return _currentList; }
      }

      protected override void OnClosing(CancelEventArgs e)
      {
         // A fresh list is built on every close, whatever closed the form, so the result includes
         // all adds, removals and moves.
         _currentList = new List<EventAttributeDescriptor>();
         foreach(EventAttributeDescriptor attributeDescriptor in _lbObjectList.Items)
         {
            _currentList.Add(attributeDescriptor);
         }
         base.OnClosing(e);      
      }

      private void _sbAdd_Click(object sender, EventArgs e)
      {
         // Items.Add returns the new index; selecting it raises SelectedIndexChanged, which shows
         // the entry in the grid and updates the buttons before the service is told about it.
         var itemIndex = _lbObjectList.Items.Add(new EventConstantAttributeDescriptor("New Entry"));
         _lbObjectList.SetSelected(itemIndex,true);
         AddChangeConstantEntry((EventConstantAttributeDescriptor)_lbObjectList.SelectedItem);
      }

      private void _sbRemove_Click(object sender, EventArgs e)
      {
         // EnableButtons disables Remove when nothing is selected and for variable entries. The
         // service is told before the entry leaves the list, and the descriptor is disposed last,
         // after the list and grid no longer hold it.
         EventConstantAttributeDescriptor constantAttributeDescriptor = (EventConstantAttributeDescriptor)_lbObjectList.SelectedItem;
         RemoveConstantEntry(constantAttributeDescriptor);
         _lbObjectList.Items.Remove(_lbObjectList.SelectedItem);
         _lbObjectList.SelectedItem = null;
         _objectProperty.SelectedObject = null;
         constantAttributeDescriptor.Dispose();
         EnableButtons();
      }

      private void _sbClose_Click(object sender, EventArgs e)
      {
         Close();
      }

      private void _lbObjectList_SelectedIndexChanged(object sender, EventArgs e)
      {
         // The grid follows the selection, including null, which empties it.
         if (_lbObjectList.SelectedItem != null)
         {
            _objectProperty.SelectedObject = _lbObjectList.SelectedItem;
         }
         EnableButtons();
         _objectProperty.SelectedObject = _lbObjectList.SelectedItem;
      }

      private void _objectProperty_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
      {
         // Read before the list is rebuilt; the as-cast gives null for non-constant entries, so
         // only constant entries are reported to the service.
         EventConstantAttributeDescriptor selectedDescriptor = _lbObjectList.SelectedItem as EventConstantAttributeDescriptor;
         // Re-adding every item makes the list redraw each entry's text after a property edit.
         // The selection is restored afterwards, so the grid and buttons stay on the edited entry.
         object[] objectList = new object[_lbObjectList.Items.Count];
         _lbObjectList.Items.CopyTo(objectList, 0);
         int selectedIndex = _lbObjectList.SelectedIndex;
         _lbObjectList.Items.Clear();

         foreach(EventAttributeDescriptor attributeDescriptor in objectList)
         {
            _lbObjectList.Items.Add(attributeDescriptor);
         }
         _lbObjectList.SelectedIndex = selectedIndex;
         if (selectedDescriptor != null)
         {
            ChangeConstantEntryType(selectedDescriptor);
         }
         EnableButtons();            
      }

      private void ChangeConstantEntryType(EventConstantAttributeDescriptor attributeDescriptor)
      {
         // GetService resolves through the Site set in the constructor; if it returns null, the
         // notification is skipped. The two helpers below follow the same pattern.
         IEventStatusDetail detail = (IEventStatusDetail)GetService(typeof(IEventStatusDetail));
         if (detail != null)
         {
            detail.ChangeConstantEntryType(attributeDescriptor);
         }
      }

      private void AddChangeConstantEntry(EventConstantAttributeDescriptor attributeDescriptor)
      {
         IEventStatusDetail detail = (IEventStatusDetail)GetService(typeof(IEventStatusDetail));
         if (detail != null)
         {
            detail.AddChangeConstantEntry(attributeDescriptor);
         }
      }

      private void RemoveConstantEntry(EventConstantAttributeDescriptor attributeDescriptor)
      {
         IEventStatusDetail detail = (IEventStatusDetail)GetService(typeof(IEventStatusDetail));
         if (detail != null)
         {
            detail.RemoveConstantEntry(attributeDescriptor);
         }
      }

      private void _sbMoveUp_Click(object sender, EventArgs e)
      {
         EventConstantAttributeDescriptor constantAttributeDescriptor = (EventConstantAttributeDescriptor)_lbObjectList.SelectedItem;
         int currentIndex = _lbObjectList.SelectedIndex;
         // Insert-then-remove move: with [A,B,C,D] and C selected at 2, inserting C at 1 gives
         // [A,C,B,C,D], selecting index 1 updates the grid and buttons, and removing index 3 (the
         // old C, shifted by the insert) gives [A,C,B,D].
         _lbObjectList.Items.Insert(currentIndex - 1, constantAttributeDescriptor);
         _lbObjectList.SetSelected(currentIndex - 1, true);
         _lbObjectList.Items.RemoveAt(currentIndex + 1);
      }

      private void _sbMoveDown_Click(object sender, EventArgs e)
      {
         EventConstantAttributeDescriptor constantAttributeDescriptor = (EventConstantAttributeDescriptor)_lbObjectList.SelectedItem;
         int currentIndex = _lbObjectList.SelectedIndex;
         // Same pattern downward: with C at 2, inserting at 4 gives [A,B,C,D,C], and removing
         // index 2 gives [A,B,D,C], so the moved entry ends at index 3. EnableButtons disables
         // this button on the last entry, where index + 2 would be out of range.
         _lbObjectList.Items.Insert(currentIndex + 2, constantAttributeDescriptor);
         _lbObjectList.SetSelected(currentIndex + 2, true);
         _lbObjectList.Items.RemoveAt(currentIndex);
      }

      private void EnableButtons()
      {
         // Variable entries can never be removed or moved; the second block then narrows the move
         // buttons by position.
         if (_lbObjectList.SelectedItem != null)
         {
            _sbRemove.Enabled = !(_lbObjectList.SelectedItem is EventVariableAttributeDescriptor);
            _sbMoveUp.Enabled = !(_lbObjectList.SelectedItem is EventVariableAttributeDescriptor);
            _sbMoveDown.Enabled = !(_lbObjectList.SelectedItem is EventVariableAttributeDescriptor);
         }
         else
         {
            _sbRemove.Enabled = false;
            _sbMoveUp.Enabled = false;
            _sbMoveDown.Enabled = false;
         }
         if (_lbObjectList.SelectedItem != null && !(_lbObjectList.SelectedItem is EventVariableAttributeDescriptor))
         {
            // Example: a single entry at index 0 gets neither move button, because Items.Count > 1
            // is false and the last-index branch is not reached. A middle entry keeps both buttons
            // from the first block.
            if (_lbObjectList.SelectedIndex == 0)
            {
               _sbMoveUp.Enabled = false;
               _sbMoveDown.Enabled = _lbObjectList.Items.Count > 1;
            }
            else if (_lbObjectList.SelectedIndex == _lbObjectList.Items.Count - 1)
            {
               _sbMoveUp.Enabled = true;
               _sbMoveDown.Enabled = false;
            }
         }
      }
   }

   internal class EventAttributeDescriptorListSelector : UITypeEditor
   {
      private IWindowsFormsEditorService _wfes;
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         return UITypeEditorEditStyle.Modal;
      }

      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         // The site comes from the property grid's service provider and is passed on so the editor
         // form can reach IEventStatusDetail.
         ISite site = (ISite) PropertyGridServices.GetService(provider, typeof(ISite));
         _wfes = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
         if (_wfes != null)
         {
            EventAttributeDescriptorListEditor form = new EventAttributeDescriptorListEditor((List<EventAttributeDescriptor>)value, site);
            // The dialog result is ignored: CurrentList is read after any close, so changes are
            // kept even when the form is closed with Close, whose DialogResult is Cancel.
            form.ShowDialog();
            value = form.CurrentList;
            form.Dispose();
         }

         return value;
      }
   }
}
