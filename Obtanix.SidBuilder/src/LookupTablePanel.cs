/*
 * Lists the spec's lookup tables by name in a sorted list box and shows the selected table's
 * descriptor in a property grid. Initialize stores both documents and fills the list. New Table
 * runs a creation wizard and adds the result to the spec's LookupTableDescriptors. The Remove
 * button and the Delete key take the selected table out of that dictionary and out of the list.
 * IsOkToRemoveItem lets other code check whether any table still uses a parameter before removing
 * it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.SidBuilder.Specification;
using LookupTableDescriptor = Obtanix.SidBuilder.Specification.Descriptors.LookupTableDescriptor;

namespace Obtanix.SidBuilder
{
   internal class LookupTablePanel : System.Windows.Forms.UserControl
   {
      /// <summary>
      /// Holds ItemAddedListener delegates registered through the add and remove methods.
      /// </summary>
      private readonly System.Collections.ArrayList _itemAddedListeners = new System.Collections.ArrayList();
      private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
      private System.ComponentModel.IContainer _components;
      private System.Windows.Forms.Label _headerLabel;
      private System.Windows.Forms.Panel _centerPanel;
      private System.Windows.Forms.Button _removeButton;
      private System.Windows.Forms.ListBox _tablesListBox;
      private System.Windows.Forms.Button _addButton;
      private System.Windows.Forms.Splitter _lookupSplitter;
      private System.Windows.Forms.Button _arraysButton;
      private SidSpecDocument _sidSpecDocument;
      private ISidDocument _sidDocument;

      public LookupTablePanel()
      {
         InitializeComponent();
      }

      protected override void Dispose( bool disposing )
      {
         if( disposing )
         {
            _components?.Dispose();
         }
         base.Dispose( disposing );
      }

      private void InitializeComponent()
      {
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this._headerLabel = new System.Windows.Forms.Label();
            this._centerPanel = new System.Windows.Forms.Panel();
            this._arraysButton = new System.Windows.Forms.Button();
            this._removeButton = new System.Windows.Forms.Button();
            this._tablesListBox = new System.Windows.Forms.ListBox();
            this._addButton = new System.Windows.Forms.Button();
            this._lookupSplitter = new System.Windows.Forms.Splitter();
            this._centerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.AllowDrop = true;
            this._itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
            this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._itemPropertyGrid.Location = new System.Drawing.Point(284, 25);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this._itemPropertyGrid.Size = new System.Drawing.Size(200, 339);
            this._itemPropertyGrid.TabIndex = 24;
            // 
            // _headerLabel
            // 
            this._headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            this._headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this._headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._headerLabel.ForeColor = System.Drawing.SystemColors.Window;
            this._headerLabel.Location = new System.Drawing.Point(0, 0);
            this._headerLabel.Name = "_headerLabel";
            this._headerLabel.Size = new System.Drawing.Size(484, 25);
            this._headerLabel.TabIndex = 25;
            this._headerLabel.Text = "Lookup Tables";
            // 
            // _centerPanel
            // 
            this._centerPanel.Controls.Add(this._arraysButton);
            this._centerPanel.Controls.Add(this._removeButton);
            this._centerPanel.Controls.Add(this._tablesListBox);
            this._centerPanel.Controls.Add(this._addButton);
            this._centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._centerPanel.Location = new System.Drawing.Point(0, 25);
            this._centerPanel.Name = "_centerPanel";
            this._centerPanel.Size = new System.Drawing.Size(284, 339);
            this._centerPanel.TabIndex = 26;
            // 
            // _arraysButton
            // 
            this._arraysButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._arraysButton.Location = new System.Drawing.Point(156, 312);
            this._arraysButton.Name = "_arraysButton";
            this._arraysButton.Size = new System.Drawing.Size(68, 23);
            this._arraysButton.TabIndex = 33;
            this._arraysButton.Text = "Arrays";
            this._arraysButton.Click += new System.EventHandler(this._arraysButton_Click);
            // 
            // _removeButton
            // 
            this._removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._removeButton.Enabled = false;
            this._removeButton.Location = new System.Drawing.Point(80, 311);
            this._removeButton.Name = "_removeButton";
            this._removeButton.Size = new System.Drawing.Size(68, 24);
            this._removeButton.TabIndex = 30;
            this._removeButton.Text = "Remove";
            this._removeButton.Click += new System.EventHandler(this._removeButton_Click);
            // 
            // _tablesListBox
            // 
            this._tablesListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._tablesListBox.Location = new System.Drawing.Point(0, 4);
            this._tablesListBox.Name = "_tablesListBox";
            this._tablesListBox.Size = new System.Drawing.Size(284, 303);
            this._tablesListBox.Sorted = true;
            this._tablesListBox.TabIndex = 31;
            this._tablesListBox.SelectedIndexChanged += new System.EventHandler(this._tablesListBox_SelectedIndexChanged);
            this._tablesListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._tablesListBox_KeyDown);
            // 
            // _addButton
            // 
            this._addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._addButton.Location = new System.Drawing.Point(4, 311);
            this._addButton.Name = "_addButton";
            this._addButton.Size = new System.Drawing.Size(68, 24);
            this._addButton.TabIndex = 29;
            this._addButton.Text = "New Table";
            this._addButton.Click += new System.EventHandler(this._addButton_Click);
            // 
            // _lookupSplitter
            // 
            this._lookupSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this._lookupSplitter.Location = new System.Drawing.Point(281, 25);
            this._lookupSplitter.Name = "_lookupSplitter";
            this._lookupSplitter.Size = new System.Drawing.Size(3, 339);
            this._lookupSplitter.TabIndex = 27;
            this._lookupSplitter.TabStop = false;
            // 
            // LookupTablePanel
            // 
            this.Controls.Add(this._lookupSplitter);
            this.Controls.Add(this._centerPanel);
            this.Controls.Add(this._itemPropertyGrid);
            this.Controls.Add(this._headerLabel);
            this.Name = "LookupTablePanel";
            this.Size = new System.Drawing.Size(484, 364);
            this._centerPanel.ResumeLayout(false);
            this.ResumeLayout(false);

      }

      /// <summary>
      /// Must run before any handler here, since they all read the spec document.
      /// </summary>
      public void Initialize( SidSpecDocument sidSpecDocument, ISidDocument sidDocument )
      {
         _sidSpecDocument = sidSpecDocument;
         _sidDocument = sidDocument;

         PopulateListBoxItems();
      }

      private void PopulateListBoxItems()
      {
         _tablesListBox.Items.Clear();

         _itemPropertyGrid.SelectedObject = null;
         foreach( LookupTableDescriptor lookupTableDescriptor in _sidSpecDocument.LookupTableDescriptors.Values )
         {
            _tablesListBox.Items.Add( lookupTableDescriptor.Name );
         }

         // Selecting the first name raises SelectedIndexChanged, which fills the grid and enables
         // Remove.
         if( _tablesListBox.Items.Count > 0 )
            _tablesListBox.SelectedIndex = 0;
      }

      private void _addButton_Click( object sender, System.EventArgs e )
      {
          using (Wizard.WizardUI wizard = new Wizard.WizardUI("Create Lookup Table", Properties.Resources.Table2D_48x48))
          {
              using (Obtanix.SidBuilder.Wizard.LookupTableCreator creator = new Wizard.LookupTableCreator(wizard, _sidDocument, _sidSpecDocument))
              {
                  // Modal; the creator's result is read only after the wizard closes.
                  wizard.ShowDialog(this);
                  if (!creator.Cancelled)
                  {
                      LookupTableDescriptor descriptor = creator.LookupTableDescriptor;
                      _sidSpecDocument.LookupTableDescriptors.Add(descriptor.Name, descriptor);
                      _tablesListBox.Items.Add(descriptor.Name);
                      // The list is sorted, so the new name's position is looked up rather than
                      // assumed to be last.
                      _tablesListBox.SelectedIndex = _tablesListBox.Items.IndexOf(descriptor.Name);
                      _tablesListBox.Select();
                      NotifyDataChanged();
                  }
              }
          }
          // Recomputed whether the wizard was cancelled or not.
          _removeButton.Enabled = _sidSpecDocument.LookupTableDescriptors.Count > 0;
      }

      private void NotifyDataChanged()
      {
         _sidSpecDocument.HasChanged = true;
      }

      #region  Editing UI and User Interaction

      private void _removeButton_Click( object sender, System.EventArgs e )
      {
         Remove( (ParameterName) _tablesListBox.SelectedItem );
      }

      private void Remove( ParameterName tableName )
      {
         // Casting to object makes this a reference test that bypasses any == operator on
         // ParameterName; clicking Remove with nothing selected returns here.
         if( (object) tableName == null )
            return;

         _sidSpecDocument.LookupTableDescriptors.Remove( tableName );
         _tablesListBox.Items.Remove( tableName );

         _removeButton.Enabled = _sidSpecDocument.LookupTableDescriptors.Count > 0;

         NotifyDataChanged();
      }

      private void NotifyItemAddedListeners( SpecItemDescriptor descriptor )
      {
         for( int i = 0; i < _itemAddedListeners.Count; ++i )
         {
            ((ItemAddedListener) _itemAddedListeners[i])( descriptor );
         }
      }

      public void AddItemAddedListener( ItemAddedListener listener )
      {
         _itemAddedListeners.Add( listener );
      }

      public void RemoveItemAddedListener( ItemAddedListener listener )
      {
         _itemAddedListeners.Remove( listener );
      }

      public void ItemRemoved( ParameterName itemName )
      {
      }

      #endregion


      #region Listener Delegates

      public delegate void ItemAddedListener( IParameterDescriptor descriptor );

      #endregion
      /// <summary>
      /// Returns false when the name is any table's output array or any of its inputs; with no
      /// tables it returns true.
      /// </summary>
      public bool IsOkToRemoveItem( Obtanix.Sid.Descriptors.ParameterName itemName )
      {
         foreach( LookupTableDescriptor descriptor in _sidSpecDocument.LookupTableDescriptors.Values )
         {
            // The object cast sends this through the virtual Equals(object).
            if( ((object) descriptor.OutputArrayDescriptor.Name).Equals(itemName))
               {
               return false;
            }
            else
            {
               for( int i = 0; i < descriptor.InputParameterNames.Length; ++i )
               {
                  if( ((object) descriptor.InputParameterNames[i]).Equals( itemName ) )
                  {
                     return false;
                  }
               }
            }
         }

         return true;
      }

      private void _itemPropertyGrid_DragDrop( object sender, System.Windows.Forms.DragEventArgs e )
      {
      }

      private void _itemPropertyGrid_DragEnter( object sender, System.Windows.Forms.DragEventArgs e )
      {
         e.Effect = System.Windows.Forms.DragDropEffects.Copy;
      }

      private void _tablesListBox_KeyDown( object sender, System.Windows.Forms.KeyEventArgs e )
      {
         if( e.KeyCode == Keys.Delete && _tablesListBox.SelectedItem != null )
         {
            Remove( (ParameterName) _tablesListBox.SelectedItem );
            // Rebuilding the list reselects the first table, so repeated Delete presses keep
            // removing tables.
            PopulateListBoxItems();
         }
      }

      private void _tablesListBox_SelectedIndexChanged( object sender, System.EventArgs e )
      {
         _removeButton.Enabled = _tablesListBox.SelectedItem != null;

         if( _tablesListBox.SelectedItem == null )
         {
            _itemPropertyGrid.SelectedObject = null;
         }
         else
         {
            // The selected item is the table name, which is also the dictionary key.
            _itemPropertyGrid.SelectedObject = (LookupTableDescriptor) _sidSpecDocument.LookupTableDescriptors[_tablesListBox.SelectedItem];
         }
      }

      private void _arraysButton_Click( object sender, System.EventArgs e )
      {
         // Opens the array editor modally over this panel.
         new ArrayForm( _sidSpecDocument, _sidDocument ).ShowDialog( this );
      }
   }
}
