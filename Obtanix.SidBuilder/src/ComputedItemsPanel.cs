/*
 * Shows the computed parameter descriptors of a SidSpecDocument in a tree whose node paths use "."
 * as separator, and edits the selected ones in a property grid. Initialize must run first: it
 * stores the document and loads the tree, and every later handler reads ComputedParamDescriptors
 * from that stored document. Dropping numeric ParameterDescriptors onto the tree creates one
 * computed parameter per source, named after it with a "Calc" suffix. Pressing Delete removes the
 * selected nodes and their descriptors, once the remove-query listeners allow it. Other editors
 * are kept in step through three listener lists and the single DescriptorsChangeListener action,
 * while ItemAdded and ItemRemoved take in changes made elsewhere.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.SidBuilder.Specification;
using ExpressionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.ExpressionDescriptor;

namespace Obtanix.SidBuilder
{
    internal class ComputedItemsPanel : System.Windows.Forms.UserControl
    {
        #region Data Members
        //////////////////////////////////////////////////////////////////////////////
        //
        // Nested Types
        //
        //////////////////////////////////////////////////////////////////////////////

        public delegate void ItemRemovedListener(string itemName);
        /// <summary>
        /// A query listener returns false to keep the named item; a single false vetoes that
        /// removal.
        /// </summary>
        public delegate bool ItemRemoveQueryListener(string itemName);
        public delegate void ItemAddedListener(IParameterDescriptor descriptor);

        //////////////////////////////////////////////////////////////////////////////
        //
        // Instance Methods
        //
        //////////////////////////////////////////////////////////////////////////////

        #region Private Members

        private SidSpecDocument _sidSpecDocument = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer _components = null;

        /// <summary>
        /// Set through DescriptorsChangeListener and run after drops that add items, after each
        /// Delete key press and after ItemRemoved; null means nothing is called.
        /// </summary>
        private Action _descriptorsChangedListener = null;

        private System.Windows.Forms.Label _headerLabel;
        private System.Windows.Forms.Panel _propertiesPanel;
        private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
        private System.Windows.Forms.Splitter _itemPanelSplitter;
        private SidSpecDelimitedNameTreeView _delimitedNameTreeView;
        private System.Windows.Forms.ToolTip _toolTip;

        /// <summary>
        /// Each list is called in the order its listeners were added.
        /// </summary>
        private readonly List<ItemRemovedListener> _itemRemovedListeners = new List<ItemRemovedListener>();
        private readonly List<ItemRemoveQueryListener> _itemRemoveQueryListeners = new List<ItemRemoveQueryListener>();
        private readonly List<ItemAddedListener> _itemAddedListeners = new List<ItemAddedListener>();
        #endregion
        #endregion //Data Members

        public ComputedItemsPanel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Registered with _components, so Dispose releases the tooltip together with the
            // designer components.
            this._toolTip = new System.Windows.Forms.ToolTip(_components);
            this._toolTip.ShowAlways = true;
        }

        //////////////////////////////////////////////////////////////////////////////
        //
        // Class Methods
        //
        //////////////////////////////////////////////////////////////////////////////

        #region Public Members

        /// <summary>
        /// Clean up any resources being used.
        /// <param name="disposing">If disposing equals true, all resources will be disposed</param>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check keeps a second Dispose call from disposing the components
            // again.
            if (!IsDisposed && disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code
        //////////////////////////////////////////////////////////////////////////////
        //
        // Private Methods
        //
        //////////////////////////////////////////////////////////////////////////////

        #region Windows Form Designer generated methods

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _components = new System.ComponentModel.Container();
            this._headerLabel = new System.Windows.Forms.Label();
            this._propertiesPanel = new System.Windows.Forms.Panel();
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this._itemPanelSplitter = new System.Windows.Forms.Splitter();
            this._delimitedNameTreeView = new Obtanix.SidBuilder.SidSpecDelimitedNameTreeView();
            this._propertiesPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _headerLabel
            // 
            this._headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            this._headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this._headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._headerLabel.ForeColor = System.Drawing.SystemColors.Window;
            this._headerLabel.Location = new System.Drawing.Point(0, 0);
            this._headerLabel.Name = "_headerLabel";
            this._headerLabel.Size = new System.Drawing.Size(484, 25);
            this._headerLabel.TabIndex = 18;
            this._headerLabel.Text = "Computed Parameters";
            // 
            // _propertiesPanel
            // 
            this._propertiesPanel.Controls.Add(this._itemPropertyGrid);
            this._propertiesPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this._propertiesPanel.Location = new System.Drawing.Point(233, 25);
            this._propertiesPanel.Name = "_propertiesPanel";
            this._propertiesPanel.Size = new System.Drawing.Size(251, 339);
            this._propertiesPanel.TabIndex = 23;
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._itemPropertyGrid.Cursor = System.Windows.Forms.Cursors.HSplit;
            this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._itemPropertyGrid.Location = new System.Drawing.Point(3, 4);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.Size = new System.Drawing.Size(245, 332);
            this._itemPropertyGrid.TabIndex = 22;
            this._itemPropertyGrid.ToolbarVisible = false;
            this._itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);
            // 
            // _itemPanelSplitter
            // 
            this._itemPanelSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this._itemPanelSplitter.Location = new System.Drawing.Point(230, 25);
            this._itemPanelSplitter.Name = "_itemPanelSplitter";
            this._itemPanelSplitter.Size = new System.Drawing.Size(3, 339);
            this._itemPanelSplitter.TabIndex = 24;
            this._itemPanelSplitter.TabStop = false;
            // 
            // _delimitedNameTreeView
            // 
            this._delimitedNameTreeView.AllowDrop = true;
            this._delimitedNameTreeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._delimitedNameTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._delimitedNameTreeView.HideSelection = false;
            this._delimitedNameTreeView.ImageIndex = 0;
            this._delimitedNameTreeView.Location = new System.Drawing.Point(0, 25);
            this._delimitedNameTreeView.Name = "_delimitedNameTreeView";
            this._delimitedNameTreeView.PathSeparator = ".";
            this._delimitedNameTreeView.SelectedImageIndex = 0;
            this._delimitedNameTreeView.Size = new System.Drawing.Size(230, 339);
            this._delimitedNameTreeView.Sorted = true;
            this._delimitedNameTreeView.TabIndex = 25;
            this._delimitedNameTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this._delimitedNameTreeView_DragDrop);
            this._delimitedNameTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._delimitedNameTreeView_AfterSelect);
            this._delimitedNameTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this._delimitedNameTreeView_DragEnter);
            this._delimitedNameTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this._delimitedNameTreeView_KeyDown);
            // 
            // ComputedItemsPanel
            // 
            this.Controls.Add(this._delimitedNameTreeView);
            this.Controls.Add(this._itemPanelSplitter);
            this.Controls.Add(this._propertiesPanel);
            this.Controls.Add(this._headerLabel);
            this.Name = "ComputedItemsPanel";
            this.Size = new System.Drawing.Size(484, 364);
            this._propertiesPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
        #region Public Members
        //////////////////////////////////////////////////////////////////////////////
        //
        // Public Methods
        //
        //////////////////////////////////////////////////////////////////////////////

        public void Initialize(SidSpecDocument sidSpecDocument)
        {
            // Calling this again reloads the panel from the given document. The grid is cleared
            // because its selection could belong to the previous one.
            _delimitedNameTreeView.Nodes.Clear();
            _sidSpecDocument = sidSpecDocument;
            _itemPropertyGrid.SelectedObject = null;

            // Loading existing descriptors does not notify any listener and does not mark the
            // document changed.
            foreach (SpecItemDescriptor item in _sidSpecDocument.ComputedParamDescriptors.Values)
            {
                _delimitedNameTreeView.AddNode(item, item.Name);
            }
        }
        /// <summary>
        /// Write-only; each assignment replaces the previous action.
        /// </summary>
        public Action DescriptorsChangeListener
        {
            set
            {
                _descriptorsChangedListener = value;
            }
        }

        private void NotifyDataChanged()
        {
            // Only marks the document dirty; no listener is called here.
            _sidSpecDocument.HasChanged = true;
        }

        private void NotifyItemAddedListeners(SpecItemDescriptor descriptor)
        {
            for (int i = 0; i < _itemAddedListeners.Count; i++)
            {
                ItemAddedListener listener = _itemAddedListeners[i];
                listener(descriptor);
            }
            // The change action runs once for each added descriptor, after all item-added
            // listeners have been called.
            if (_descriptorsChangedListener != null)
            {
                _descriptorsChangedListener();
            }
        }

        public void AddItemAddedListener(ItemAddedListener listener)
        {
            _itemAddedListeners.Add(listener);
        }

        public void RemoveItemAddedListener(ItemAddedListener listener)
        {
            _itemAddedListeners.Remove(listener);
        }

        /// <summary>
        /// Occurs when a drag-and-drop operation moves the mouse over the control.
        /// </summary>
        private void _delimitedNameTreeView_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Copy is allowed only when every dragged item is a plain parameter without an array
            // data type. One computed parameter, event status or array rejects the whole drop. Data
            // that is not an ArrayList is rejected too.
            if (e.Data.GetDataPresent(typeof(ArrayList)))
            {
                ArrayList parameters = (ArrayList)e.Data.GetData(typeof(ArrayList));
                foreach (object param in parameters)
                {
                    if (!(param is ParameterDescriptor) || ((ParameterDescriptor)param).DataTypeDescriptor is ArrayDescriptor)
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                }
                e.Effect = DragDropEffects.Copy;
                return;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Occurs when a drag-and-drop operation is completed.
        /// </summary>
        private void _delimitedNameTreeView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // DragDrop only follows a Copy effect, which DragEnter grants only for an ArrayList of
            // ParameterDescriptors. The cast here and the typed foreach rely on that check.
            ArrayList parameters = (ArrayList)e.Data.GetData(typeof(ArrayList));
            foreach (ParameterDescriptor param in parameters)
            {
                // Parameters whose data type is not numeric are skipped silently.
                if (param.DataTypeDescriptor is INumericDescriptor)
                {
                    // For a source escaped as Pump.Rate this builds Pump.RateCalc, whose
                    // expression refers to Pump.Rate. Access, initial value, limits, units and
                    // description are copied from the source. The access value is cast between two
                    // AccessType enums, so their numeric values must line up.
                    ComputedParameterDescriptor descriptor =
                        new ComputedParameterDescriptor(
                        param.Name.EscapedName + "Calc",
                        (Obtanix.SidBuilder.Specification.AccessType)param.Access,
                        0,
                        0,
                        param.InitialValue,
                        param.Minimum,
                        param.Maximum,
                        param.Units,
                        param.Description,
                        0,
                        new ExpressionDescriptor(param.Name.EscapedName));
                    // If a computed parameter with that name already exists, it is kept as is and
                    // nothing is announced for this source.
                    if (!_sidSpecDocument.ComputedParamDescriptors.Contains(descriptor.Name))
                    {
                        _delimitedNameTreeView.AddNode(descriptor, descriptor.Name);
                        _sidSpecDocument.ComputedParamDescriptors.Add(descriptor.Name, descriptor);
                        // Listeners receive a SpecItemDescriptor wrapping the source parameter,
                        // not the new computed descriptor.
                        NotifyItemAddedListeners(new SpecItemDescriptor(param, _sidSpecDocument));
                    }
                }
            }
            // The document is marked changed after every drop, even when nothing was added.
            NotifyDataChanged();
        }


        #endregion //Public Members
        #region Private Members
        //////////////////////////////////////////////////////////////////////////////
        //
        // Remove Methods
        //
        //////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Occurs when a key is pressed during focus.
        /// </summary>
        private void _delimitedNameTreeView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Remove Selected Nodes
            if ((e.KeyCode == Keys.Delete) && (_delimitedNameTreeView.SelectedNodes.Count > 0))
            {
                // The selection is copied to an array first, because removing nodes changes
                // SelectedNodes while the loop runs.
                TreeNode[] dummyArray = new TreeNode[_delimitedNameTreeView.SelectedNodes.Count];

                _delimitedNameTreeView.SelectedNodes.CopyTo(dummyArray);

                foreach (TreeNode node in dummyArray)
                {
                    // Nodes already taken out with an earlier selected branch are skipped, and a
                    // remove-query listener may keep a node.
                    if (node.TreeView == null || !NotifyItemRemoveQueryListeners(node.FullPath))
                    {
                        continue;
                    }
                    // The path is read before removal, because TreeNode.FullPath fails once a node
                    // is no longer in a tree.
                    string itemName = node.FullPath;
                    // A leaf goes through Remove, which also prunes ancestors left empty. A branch
                    // has all its leaves removed, and this takes the branch node itself too.
                    if (node.Nodes.Count == 0)
                    {
                        Remove(node);
                    }
                    else
                    {
                        RemoveChildNodes(node);
                    }
                    // Listeners get the path of the node the user selected, once per node, even
                    // when it was a branch with many descriptors.
                    NotifyItemRemovedListeners(itemName);
                }
                if (_delimitedNameTreeView.SelectedNode == null) //NOTE: Some of this code piggybacks on _delimitedNameTreeView_AfterSelect()
                {
                    _itemPropertyGrid.SelectedObject = null;
                }
                // Runs once per Delete key press, even if every selected node was vetoed.
                if (_descriptorsChangedListener != null)
                {
                    _descriptorsChangedListener();
                }
            }
        }

        /// <summary>
        /// Removes child nodes.
        /// </summary>
        private void RemoveChildNodes(TreeNode parentNode)
        {
            // The first child's subtree is removed over and over until none remain. When the last
            // leaf goes, Remove climbs to parentNode and removes it as well, along with any
            // ancestors that had only that one child.
            if (parentNode.Nodes.Count > 0)
            {
                while (parentNode.Nodes.Count > 0)
                {
                    RemoveChildNodes(parentNode.Nodes[0]);
                }
            }
            else
            {
                Remove(parentNode);
            }
        }

        /// <summary>
        /// Removes child nodes.  Silent on non compliance.
        /// </summary>
        private void Remove(TreeNode removeNode)
        {
            // The walk climbs while the parent has only this one child. For A.B.C with A holding
            // only B and B holding only C, removing C also removes B and then A. If A had a second
            // child, the walk would stop and A would stay.
            for (TreeNode parentNode = removeNode.Parent; parentNode != null && parentNode.Nodes.Count == 1; parentNode = removeNode.Parent)
            {
                RemoveDescriptor(removeNode);
                removeNode.Remove();
                removeNode = parentNode;
            }
            RemoveDescriptor(removeNode);
            removeNode.Remove();

            // Marks the document changed once per call, not once per pruned node.
            NotifyDataChanged();
        }

        private void RemoveDescriptor(TreeNode removeNode)
        {
            // Nodes whose Tag is not a SpecItemDescriptor leave the tree without touching the
            // document.
            if (removeNode.Tag is SpecItemDescriptor)
            {
                _sidSpecDocument.ComputedParamDescriptors.Remove(((SpecItemDescriptor)removeNode.Tag).Name);
            }
        }

        private void NotifyItemRemovedListeners(string itemName)
        {
            for (int i = 0; i < _itemRemovedListeners.Count; i++)
            {
                ItemRemovedListener listener = _itemRemovedListeners[i];
                listener(itemName);
            }
        }

        public void AddItemRemovedListener(ItemRemovedListener listener)
        {
            _itemRemovedListeners.Add(listener);
        }

        public void RemoveItemRemovedListener(ItemRemovedListener listener)
        {
            _itemRemovedListeners.Remove(listener);
        }

        private bool NotifyItemRemoveQueryListeners(string itemName)
        {
            for (int i = 0; i < _itemRemoveQueryListeners.Count; i++)
            {
                ItemRemoveQueryListener listener = _itemRemoveQueryListeners[i];
                // The first false ends the loop. With no listeners registered, removal is always
                // allowed.
                if (!listener(itemName))
                {
                    return false;
                }
            }
            return true;
        }

        public void AddItemRemoveQueryListener(ItemRemoveQueryListener listener)
        {
            _itemRemoveQueryListeners.Add(listener);
        }

        public void RemoveItemRemoveQueryListener(ItemRemoveQueryListener listener)
        {
            _itemRemoveQueryListeners.Remove(listener);
        }

        public TreeView GetItemTreeView()
        {
            // Returns the live tree control itself.
            return _delimitedNameTreeView;
        }

        public void ItemAdded(IParameterDescriptor descriptor)
        {
            // Only the tree changes here; ComputedParamDescriptors, the listeners and the dirty
            // flag are left untouched.
            _delimitedNameTreeView.AddNode(descriptor, descriptor.Name);
        }

        private void _delimitedNameTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Every selected node tagged with a ComputedParameterDescriptor is gathered, so
            // several can be edited in the grid at once. With none found, the grid is cleared.
            List<ComputedParameterDescriptor> descriptors = new List<ComputedParameterDescriptor>();

            if (_delimitedNameTreeView.SelectedNodes.Count > 0)
            {
                foreach (TreeNode node in _delimitedNameTreeView.SelectedNodes)
                {
                    ComputedParameterDescriptor descriptor = node.Tag as ComputedParameterDescriptor;
                    if (descriptor != null)
                    {
                        descriptors.Add(descriptor);
                    }
                }
            }
            _itemPropertyGrid.SelectedObjects = descriptors.Count > 0 ? descriptors.ToArray() : null;
        }

        /// <summary>
        /// For keeping editors updated when the propertygrid in this editor 
        /// is edited.
        /// </summary>
        private void _itemPropertyGrid_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            // Each grid edit marks the document changed, and the refresh makes the grid reread the
            // values it shows.
            NotifyDataChanged();
            _itemPropertyGrid.Refresh();
        }

        public void ItemRemoved(ParameterName itemName)
        {
            List<ComputedParameterDescriptor> removeDescriptors = new List<ComputedParameterDescriptor>();
            // Matches are collected first and removed only after enumeration, because changing the
            // table while enumerating it would invalidate the enumerator.
            IDictionaryEnumerator i = _sidSpecDocument.ComputedParamDescriptors.GetEnumerator();
            while (i.MoveNext())
            {
                // Every value in ComputedParamDescriptors is assumed to be a
                // ComputedParameterDescriptor; any other type would make this cast throw.
                ComputedParameterDescriptor computedParamDescriptor = (ComputedParameterDescriptor)i.Value;
                // The comparison uses DisplayName. Removing Pump.Rate therefore also drops
                // Pump.RateCalc, which a drop built with an expression naming Pump.Rate.
                if (computedParamDescriptor.ExpressionDescriptor.ParameterName.DisplayName == itemName.DisplayName)
                {
                    removeDescriptors.Add(computedParamDescriptor);
                }
            }
            foreach (ComputedParameterDescriptor descriptor in removeDescriptors)
            {
                _delimitedNameTreeView.RemoveNode(descriptor);
                _sidSpecDocument.ComputedParamDescriptors.Remove(descriptor.Name);
                // The document is marked changed once per removed descriptor. Item-removed
                // listeners are not called from here.
                NotifyDataChanged();
            }
            if (_delimitedNameTreeView.SelectedNode == null) //Some of this code piggybacks on _delimitedNameTreeView_AfterSelect()
            {
                _itemPropertyGrid.SelectedObject = null;
            }
            if (_descriptorsChangedListener != null)
            {
                // Runs even when no computed parameter matched.
                _descriptorsChangedListener();
            }
        }
        #endregion //Private Members
    }
}
