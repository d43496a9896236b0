/*
 * Edits the parameter items of a specification document through a tree of dotted names beside a
 * property grid. Initialize fills the tree from the spec's ParameterDescriptors dictionary. Later
 * adds and removals change the tree and that dictionary together. Items come in by drag-and-drop
 * or through the ItemAdded calls. Pressing Delete first asks the registered query listeners, any
 * of which can refuse, and then tells the removed listeners. Selecting nodes loads their
 * descriptors into the grid, and the panel acts as the grid's site so grid editors can ask it for
 * the sid and spec documents.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Properties;
using System.Drawing;


namespace Obtanix.SidBuilder
{
   /// <summary>
   /// Control that behaves similar to the VS 6.0 parameter browser
   /// </summary>
   internal class ItemsPanel : System.Windows.Forms.UserControl, System.ComponentModel.ISite, IServiceProvider
   {
      private System.ComponentModel.IContainer _components;
      private System.Windows.Forms.Label _headerLabel;
      private ISidDocument _sidDocument;
      private SidSpecDocument _sidSpecDocument;

      // Data
      private System.Collections.ArrayList _itemRemovedListeners = new System.Collections.ArrayList();
      /// <summary>
      /// Holds ItemRemoveQueryListener delegates; any one returning false cancels that item's
      /// removal.
      /// </summary>
      private System.Collections.ArrayList _itemRemoveQueryListeners = new System.Collections.ArrayList();

      private System.Windows.Forms.Panel _propertiesPanel;
      private System.Windows.Forms.Splitter _itemPanelSplitter;

      /// <summary>
      /// Constructor
      /// </summary>
      public ItemsPanel()
      {
         InitializeComponent();
         // Created on the components container, so Dispose releases it along with the rest.
         _toolTip = new ToolTip(_components);
         _toolTip.ShowAlways = true;

         // Must come after InitializeComponent, which creates the grid; with this panel as the
         // site, grid editors reach the documents through GetService below.
         _itemPropertyGrid.Site = this;
      }

      /// <summary>
      /// Inherited form Control
      /// </summary>
      /// <param name="disposing"></param>
      protected override void Dispose( bool disposing )
      {
         if( !IsDisposed & disposing )
         {
            if( _components != null )
            {
               _components.Dispose();
            }
         }
         base.Dispose( disposing );
      }

      private SidSpecDelimitedNameTreeView _delimitedNameTreeView;
      private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
      private ToolTip _toolTip;

      /// <summary>
      /// Docking is laid out from the last added control back to the first, so the header takes the
      /// top strip, the property panel and splitter take the right side, and the tree fills what is
      /// left.
      /// </summary>
      private void InitializeComponent()
      {
            _components = new System.ComponentModel.Container();
            _headerLabel = new Label();
            _propertiesPanel = new Panel();
            _itemPropertyGrid = new PropertyGrid();
            _itemPanelSplitter = new Splitter();
            _delimitedNameTreeView = new SidSpecDelimitedNameTreeView();
            _propertiesPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _headerLabel
            // 
            _headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            _headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
            _headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _headerLabel.ForeColor = System.Drawing.SystemColors.Window;
            _headerLabel.Location = new System.Drawing.Point(0, 0);
            _headerLabel.Name = "_headerLabel";
            _headerLabel.Size = new System.Drawing.Size(484, 25);
            _headerLabel.TabIndex = 18;
            _headerLabel.Text = "Parameters";
            // 
            // _propertiesPanel
            // 
            _propertiesPanel.Controls.Add(_itemPropertyGrid);
            _propertiesPanel.Dock = System.Windows.Forms.DockStyle.Right;
            _propertiesPanel.Location = new System.Drawing.Point(233, 25);
            _propertiesPanel.Name = "_propertiesPanel";
            _propertiesPanel.Size = new System.Drawing.Size(251, 339);
            _propertiesPanel.TabIndex = 23;
            // 
            // _itemPropertyGrid
            // 
            _itemPropertyGrid.Cursor = System.Windows.Forms.Cursors.HSplit;
            _itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            _itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            _itemPropertyGrid.Location = new System.Drawing.Point(0, 0);
            _itemPropertyGrid.Name = "_itemPropertyGrid";
            _itemPropertyGrid.Size = new System.Drawing.Size(251, 339);
            _itemPropertyGrid.TabIndex = 23;
            _itemPropertyGrid.ToolbarVisible = false;
            _itemPropertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(_itemPropertyGrid_PropertyValueChanged);
            // 
            // _itemPanelSplitter
            // 
            _itemPanelSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            _itemPanelSplitter.Location = new System.Drawing.Point(230, 25);
            _itemPanelSplitter.Name = "_itemPanelSplitter";
            _itemPanelSplitter.Size = new System.Drawing.Size(3, 339);
            _itemPanelSplitter.TabIndex = 24;
            _itemPanelSplitter.TabStop = false;
            // 
            // _delimitedNameTreeView
            // 
            _delimitedNameTreeView.AllowDrop = true;
            _delimitedNameTreeView.BorderStyle = BorderStyle.FixedSingle;
            _delimitedNameTreeView.Dock = DockStyle.Fill;
            _delimitedNameTreeView.HideSelection = false;
            _delimitedNameTreeView.ImageIndex = 0;
            _delimitedNameTreeView.Location = new Point(0, 25);
            _delimitedNameTreeView.Name = "_delimitedNameTreeView";
            _delimitedNameTreeView.PathSeparator = ".";
            _delimitedNameTreeView.SelectedImageIndex = 0;
            _delimitedNameTreeView.Size = new Size(230, 339);
            _delimitedNameTreeView.Sorted = true;
            _delimitedNameTreeView.TabIndex = 25;
            _delimitedNameTreeView.DragDrop += new DragEventHandler(_delimitedNameTreeView_DragDrop);
            _delimitedNameTreeView.AfterSelect += new TreeViewEventHandler(_delimitedNameTreeView_AfterSelect);
            _delimitedNameTreeView.DragEnter += new DragEventHandler(_delimitedNameTreeView_DragEnter);
            _delimitedNameTreeView.KeyDown += new KeyEventHandler(_delimitedNameTreeView_KeyDown);
            // 
            // ItemsPanel
            // 
            Controls.Add(_delimitedNameTreeView);
            Controls.Add(_itemPanelSplitter);
            Controls.Add(_propertiesPanel);
            Controls.Add(_headerLabel);
            Name = "ItemsPanel";
            Size = new System.Drawing.Size(484, 364);
            _propertiesPanel.ResumeLayout(false);
            ResumeLayout(false);
      }
          
      /// <summary>
      /// Rebuilds the tree for a new pair of documents and empties the grid so it shows nothing
      /// from the previous spec; the handlers below read _sidSpecDocument, so this must run first.
      /// </summary>
      public void Initialize( Obtanix.Sid.ISidDocument sidDocument, Obtanix.SidBuilder.Specification.SidSpecDocument sidSpecDocument )
      {
         _delimitedNameTreeView.Nodes.Clear();

         _sidDocument = sidDocument;
         _sidSpecDocument = sidSpecDocument;

         _itemPropertyGrid.SelectedObject = null;
         foreach( SpecItemDescriptor itemDescriptor in sidSpecDocument.ParameterDescriptors.Values )
         {
            _delimitedNameTreeView.AddNode( itemDescriptor, itemDescriptor.Name );
         }
      }

      private void NotifyDataChanged()
      {
         _sidSpecDocument.HasChanged = true;
      }

      private void _delimitedNameTreeView_DragEnter( object sender, System.Windows.Forms.DragEventArgs e )
      {
         // Only allow certain data type for drag and drop
         if( e.Data.GetDataPresent( typeof( System.Collections.ArrayList ) ) )
         {
            // Prevent dragging read only or computed parameters into spec
            foreach( object o in (System.Collections.ArrayList) e.Data.GetData( typeof( System.Collections.ArrayList ) ) )
            {
               // One rejected item blocks the whole drop: dragging three parameters where one is
               // computed gives None for all three.
               if( o is ComputedParameterDescriptor  ||
                  o is Obtanix.Sid.Descriptors.EventStatusDescriptor )
               {
                  e.Effect = System.Windows.Forms.DragDropEffects.None;
                  return;
               }
            }

            // Reached only when every dragged item passed the check above.
            e.Effect = System.Windows.Forms.DragDropEffects.Copy;
         }
         else
         {
            e.Effect = System.Windows.Forms.DragDropEffects.None;
         }
      }

      private void _delimitedNameTreeView_DragDrop( object sender, System.Windows.Forms.DragEventArgs e )
      {
         // Process any dropped parameters
         foreach( object o in (System.Collections.ArrayList) e.Data.GetData( typeof( System.Collections.ArrayList ) ) )
         {
            // Copy the parameter descriptor into a spec item descriptor
            SpecItemDescriptor itemDescriptor = new SpecItemDescriptor( (ParameterDescriptor) o, _sidSpecDocument );
            // Names already in the spec are skipped, so dropping the same parameter twice leaves a
            // single entry.
            if( !_sidSpecDocument.ParameterDescriptors.ContainsKey( itemDescriptor.Name ) )
            {
               _delimitedNameTreeView.AddNode( itemDescriptor, itemDescriptor.Name );
               _sidSpecDocument.ParameterDescriptors.Add( itemDescriptor.Name, itemDescriptor );
            }
         }

         // Runs even when every dropped item was a duplicate.
         NotifyDataChanged();
      }

      private void _delimitedNameTreeView_KeyDown( object sender, KeyEventArgs e )
      {
         if( e.KeyCode == Keys.Delete && (_delimitedNameTreeView.SelectedNodes.Count > 0) )
         {
            // Snapshot, because Remove takes nodes out of the tree while this loop runs and that
            // can change the selection collection.
            TreeNode[] nodesToRemove = new TreeNode[_delimitedNameTreeView.SelectedNodes.Count];
            _delimitedNameTreeView.SelectedNodes.CopyTo( nodesToRemove );

            foreach( TreeNode removeNode in nodesToRemove )
            {
               // A node with children is cleared leaf by leaf, so each leaf gets its own removal
               // check.
               if( removeNode.Nodes.Count == 0 )
               {
                  Remove( removeNode );
               }
               else
               {
                  RemoveChildNodes( removeNode );
               }
            }

            // Once the deleted nodes leave nothing selected, the grid is emptied so it does not
            // keep showing removed descriptors.
            if( _delimitedNameTreeView.SelectedNode == null )
               _itemPropertyGrid.SelectedObject = null;
         }
      }

      /// <summary>
      /// Recurses down to the leaves and passes each one to Remove; a leaf that is refused stays,
      /// and so do its ancestors.
      /// </summary>
      private void RemoveChildNodes( TreeNode parentNode )
      {
         if( parentNode.Nodes.Count > 0 )
         {
            TreeNode[] childNodes = new TreeNode[parentNode.Nodes.Count];
            // Snapshot, because Remove deletes children, and possibly parentNode itself, during
            // the loop.
            parentNode.Nodes.CopyTo( childNodes, 0 );
            foreach( TreeNode childNode in childNodes )
            {
               RemoveChildNodes( childNode );
            }
         }
         else
         {
            Remove( parentNode );
         }

      }

      /// <summary>
      /// The leaf's Tag must be a SpecItemDescriptor, or the casts below throw
      /// InvalidCastException.
      /// </summary>
      private void Remove( TreeNode removeNode )
      {
         // Bail if denied
         if( !NotifyItemRemoveQueryListeners( ((SpecItemDescriptor) removeNode.Tag).Name ) )
            return;

         // Notify who cares
         NotifyItemRemovedListeners( ((SpecItemDescriptor) removeNode.Tag).Name );

         // Walks upward while the parent would be left empty. Example: for A>B>C where each node
         // has one child, removing C removes C, then B, and leaves removeNode = A with no parent,
         // so A is removed after the loop.
         for( TreeNode parentNode = removeNode.Parent; parentNode != null && parentNode.Nodes.Count == 1; parentNode = removeNode.Parent  )
         {
            RemoveDescriptor( removeNode );
            removeNode.Remove();
            removeNode = parentNode;
         }
         // removeNode is now either the original leaf or the highest ancestor that would otherwise
         // be left without children.
         RemoveDescriptor( removeNode );
         removeNode.Remove();

         NotifyDataChanged();
      }

      private void RemoveDescriptor( TreeNode removeNode )
      {
         // Nodes without a SpecItemDescriptor tag have no dictionary entry, so nothing needs
         // removing.
         if( removeNode.Tag is SpecItemDescriptor )
         {
            _sidSpecDocument.ParameterDescriptors.Remove( ((SpecItemDescriptor) removeNode.Tag).Name );
         }
      }

      private void NotifyItemRemovedListeners( ParameterName itemName )
      {
         for( int i = 0; i < _itemRemovedListeners.Count; ++i )
         {
            ((ItemRemovedListener) _itemRemovedListeners[i])( itemName );
         }
      }

      public void AddItemRemovedListener( ItemRemovedListener listener )
      {
         _itemRemovedListeners.Add( listener );
      }

      public void RemoveItemRemovedListener( ItemRemovedListener listener )
      {
         _itemRemovedListeners.Remove( listener );
      }

      private bool NotifyItemRemoveQueryListeners( ParameterName itemName )
      {
         for( int i = 0; i < _itemRemoveQueryListeners.Count; ++i )
         {
            // Stops at the first refusal; later listeners are not asked.
            if( !((ItemRemoveQueryListener) _itemRemoveQueryListeners[i])( itemName ) )
               return false;
         }
         // With no listeners registered, removal is allowed.
         return true;
      }

      public void AddItemRemoveQueryListener( ItemRemoveQueryListener listener )
      {
         _itemRemoveQueryListeners.Add( listener );
      }

      public void RemoveItemRemoveQueryListener( ItemRemoveQueryListener listener )
      {
         _itemRemoveQueryListeners.Remove( listener );
      }

      public TreeView GetItemTreeView()
      {
         return _delimitedNameTreeView;
      }

      /// <summary>
      /// Ignores computed descriptors and names already present; it stores the descriptor cast to
      /// SpecItemDescriptor, so callers must pass one.
      /// </summary>
      public void ItemAdded( IParameterDescriptor descriptor )
      {
         if( descriptor is ComputedParameterDescriptor
            || _sidSpecDocument.ParameterDescriptors.ContainsKey( descriptor.Name ) )
         {
            return;
         }

         _delimitedNameTreeView.AddNode( descriptor, descriptor.Name );
         _sidSpecDocument.ParameterDescriptors.Add( descriptor.Name, (SpecItemDescriptor) descriptor );
      }

      /// <summary>
      /// Returns the instance the spec holds: the existing one when the name is taken, otherwise
      /// the argument after storing it. Computed descriptors come back unchanged and are not
      /// stored.
      /// </summary>
      public SpecItemDescriptor ItemAdded( SpecItemDescriptor descriptor )
      {
         if( descriptor is ComputedParameterDescriptor )
         {
            return descriptor;
         }

         if( _sidSpecDocument.ParameterDescriptors.ContainsKey( descriptor.Name ) )
         {
            return _sidSpecDocument.ParameterDescriptors[ descriptor.Name ];
         }

         _delimitedNameTreeView.AddNode( descriptor, descriptor.Name );
         _sidSpecDocument.ParameterDescriptors.Add( descriptor.Name, descriptor );
         return descriptor;
      }

      /// <summary>
      /// Shows every selected item together in the grid; nodes whose Tag is not a
      /// SpecItemDescriptor are skipped, and an empty result sets null so the grid clears.
      /// </summary>
      private void _delimitedNameTreeView_AfterSelect(object sender, TreeViewEventArgs e)
      {
          // Find all selected nodes with SidDescriptors as tags (that means it's not a placeholder-node)
          System.Collections.Generic.List<SpecItemDescriptor> descriptors = new System.Collections.Generic.List<SpecItemDescriptor>();
          if (_delimitedNameTreeView.SelectedNodes.Count > 0)
          {
              foreach (TreeNode node in _delimitedNameTreeView.SelectedNodes)
              {
                  SpecItemDescriptor descriptor = node.Tag as SpecItemDescriptor;
                  if (descriptor != null)
                  {
                      descriptors.Add(descriptor);
                  }
              }
          }

          // Setup the Property Grid to show them
          _itemPropertyGrid.SelectedObjects = descriptors.Count > 0 ? descriptors.ToArray() : null;
      }

      private void _itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
      {
          NotifyDataChanged();
          // Only a DataType edit updates the selected tree node; other properties leave the tree
          // as it is.
          if (e.ChangedItem.Label.Equals("DataType"))
              _delimitedNameTreeView.UpdateSelectedNode();
          // Re-reads every shown property after the edit.
          _itemPropertyGrid.Refresh(); 
      }


      #region Listener Delegates

      public delegate void ItemRemovedListener( ParameterName itemName );

      public delegate bool ItemRemoveQueryListener( ParameterName itemName );
      #endregion

      #region ISite implementation to proxy sid document and spec document services to the property grid

      /// <summary>
      /// Reports the property grid as the sited component.
      /// </summary>
      IComponent System.ComponentModel.ISite.Component
      {
         get
         {
            return _itemPropertyGrid;
         }
      }

      bool System.ComponentModel.ISite.DesignMode
      {
         get
         {
            return false;
         }
      }

      /// <summary>
      /// Grid editors and converters ask the site for services; only the two document types are
      /// answered, and any other type gets null.
      /// </summary>
      object System.IServiceProvider.GetService( Type serviceType )
      {
         if( serviceType == typeof( ISidDocument ) )
            return _sidDocument;
         else if( serviceType == typeof( SidSpecDocument ) ) // Yes, this is correct as is
            return _sidSpecDocument;
         else
            return null;
      }

      /// <summary>
      /// Returns the panel's own container, which is null when the panel was not added to one.
      /// </summary>
      System.ComponentModel.IContainer System.ComponentModel.ISite.Container
      {
         get
         {
            return this.Container;
         }
      }

      string System.ComponentModel.ISite.Name
      {
         get
         {
            return this.Name;
         }
         set
         {
            this.Name = value;
         }
      }

      #endregion
   }
}
