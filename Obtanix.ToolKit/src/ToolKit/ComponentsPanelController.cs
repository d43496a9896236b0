using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.Sid;
using System.ComponentModel.Design;
using Obtanix.Sid.Descriptors;
using System.Collections;
using System.ComponentModel;

namespace Obtanix.ToolKit
{
    
    /// <summary>
    /// This class is responsible for handling all interaction with the componetsPanel, such as
    /// switching between device apps, loading available components etc
    /// </summary>
    class ComponentsPanelController : IToolboxService, IDisposable
    {


        #region Constructors

        /// <summary>
        /// Constructor for Components Panel controller. This will setup all listeners for events on the Components panel including
        /// listening for when the tools devices have changed so that it knows when to update the components panel. It also
        /// gets all the info from the parameters descriptors loaded from the doper.xml (in the timestamp folder)</summary>
        /// <param name="componentsPanel"> The components panel that this class is controlling</param>
        /// <param name="rootDesingerView"> The designer this class is controlling.</param>
        /// <param name="toolDocument">The tool document this class is sharing data from</param>
        public ComponentsPanelController(ComponentsPanel componentsPanel, Control rootDesingerView, ToolDocument toolDocument, IServiceProvider serviceProvider)
        {
            // The panel, designer view and service provider are stored before any handler is
            // wired, because the handlers read these fields as soon as the panel raises an event.
            _componentsPanel = componentsPanel;
            _rootDesignerView = rootDesingerView;
            _serviceProvider = serviceProvider;
            
            // Three tree view handlers are attached here and detached in Dispose. Each handler
            // added here needs a matching removal there, or the panel keeps this controller alive
            // after disposal.
            _componentsPanel.TreeView.ItemDrag += new ItemDragEventHandler(_treeView_ItemDrag);
            _componentsPanel.TreeView.AfterSelect += new TreeViewEventHandler(_treeView_AfterSelect);
            _componentsPanel.TreeView.MouseDown += new MouseEventHandler(_treeView_MouseDown);

            _componentsPanel.DeviceSelectionChanged += new Action<DesignedDeviceApplication>(DeviceSelectionChanged);

            // The context menu builder gets _contextMenuItem_Click as its click callback, so
            // picking a menu entry stores that entry's Tag as the current toolbox item.
            _contextMenuBuilder = new ContextMenuBuilder(_contextMenuItem_Click, toolDocument, serviceProvider);
            _componentsPanel.ToolboxItemSelected += new Action<ToolboxItem>(ToolboxItemSelected);

            // The list view item builder is created last and owned by this controller. Dispose
            // releases it.
            _componentListViewItemBuilder = new ComponentListViewItemBuilder(_componentsPanel.AvailableComponentsListView, toolDocument, _serviceProvider);
        }

        #endregion

        #region IDisposable implementation
        
        public void Dispose()
        {
            // Device listeners are removed before _view is cleared, because RemoveDeviceListeners
            // reads _view to find the collection it unsubscribed from.
            if (_view != null)
            {
                RemoveDeviceListeners();
                _view = null;
            }
            // Removing a handler through a new delegate instance works because delegates with the
            // same target and method compare equal.
            _componentsPanel.TreeView.ItemDrag -= new ItemDragEventHandler(_treeView_ItemDrag);
            _componentsPanel.TreeView.AfterSelect -= new TreeViewEventHandler(_treeView_AfterSelect);
            _componentsPanel.TreeView.MouseDown -= new MouseEventHandler(_treeView_MouseDown);
            _componentsPanel.DeviceSelectionChanged -= new Action<DesignedDeviceApplication>(DeviceSelectionChanged);
            _componentsPanel.ToolboxItemSelected -= new Action<ToolboxItem>(ToolboxItemSelected);

            if (_componentListViewItemBuilder != null)
            {
                _componentListViewItemBuilder.Dispose();
                _componentListViewItemBuilder = null;
            }
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the view whose device applications are shown in the components panel.
        /// </summary>
        public IView View
        {
            get { return _view; }
            set
            {
                // Reassigning the same view does nothing. Without this check the panel would drop
                // and rebuild its listeners and clear the tree for no change.
                if (_view == value) return;
                // The order matters: unsubscribe from the old view, swap, subscribe to the new
                // one, then refresh. Swapping first would leave handlers attached to the old
                // view's device collection.
                RemoveDeviceListeners();
                _view = value;
                AddDeviceListeners();
                UpdateComponentsPanel();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method sets up listeners to listen for changes in the tools devices. These
        /// changes cause Devices to be added to or removed from the shown Component tree.
        /// </summary>
        private void AddDeviceListeners()
        {
            // A null or disposed view gets no listeners. RemoveDeviceListeners has the same guard,
            // so the two stay symmetric.
            if ((_view == null) || (_view.IsDisposed)) return;

            _view.DeviceApplications.ToolDeviceAdded += new Action<DesignedDeviceApplication>(DeviceApplications_ToolDeviceAdded);
            _view.DeviceApplications.ToolDeviceRemoved += new Action<DesignedDeviceApplication>(DeviceApplications_ToolDeviceRemoved);
            _view.DeviceApplications.ToolDevicePropertyChanged += new PropertyChangedEventHandler(DeviceApplications_ToolDevicePropertyChanged);
        }

        /// <summary>
        /// This method removed the listeners which were listening for changes in the tools devices.
        /// This will removed Devices from the shown Compoenent tree.
        /// </summary>
        private void RemoveDeviceListeners()
        {
            // When the view is already disposed, this returns without unsubscribing, so handlers
            // attached earlier are left on that view's device collection.
            if ((_view == null) || (_view.IsDisposed)) return;

            _view.DeviceApplications.ToolDeviceAdded -= new Action<DesignedDeviceApplication>(DeviceApplications_ToolDeviceAdded);
            _view.DeviceApplications.ToolDeviceRemoved -= new Action<DesignedDeviceApplication>(DeviceApplications_ToolDeviceRemoved);
            _view.DeviceApplications.ToolDevicePropertyChanged -= new PropertyChangedEventHandler(DeviceApplications_ToolDevicePropertyChanged);
        }

        #endregion

        #region Event processing support

        /// <summary>
        /// When a device property is changed, update the display panel.
        /// </summary>
        private void DeviceApplications_ToolDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateComponentsPanel();
        }

        /// <summary>
        /// When a device is removed, update the display panel.
        /// </summary>
        private void DeviceApplications_ToolDeviceRemoved(DesignedDeviceApplication obj)
        {
            UpdateComponentsPanel();
        }

        /// <summary>
        /// When a device is added, update the display panel.
        /// </summary>
        private void DeviceApplications_ToolDeviceAdded(DesignedDeviceApplication obj)
        {
            UpdateComponentsPanel();
        }

        /// <summary>
        /// When a device is selected, load the device's component tree.
        /// </summary>
        private void DeviceSelectionChanged(DesignedDeviceApplication device)
        {
            // ClearComponentsToolStrip runs outside the try block. If it throws, the cursor stays
            // as the wait cursor.
            _componentsPanel.Cursor = Cursors.WaitCursor;
            ClearComponentsToolStrip();
            try
            {
                LoadComponentTreeView(device);
            }
            finally
            {
                _componentsPanel.Cursor = Cursors.Default;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// This method clears the components FlowStrip and updates the panel shown that indicates
        /// which devices are present in the tool. This method is called whenever Devices are added or
        /// removed from the tool.
        /// </summary>
        private void UpdateComponentsPanel()
        {
            // Device events can arrive after the panel or its tree has been disposed, so the
            // refresh is skipped in that case.
            if ((_componentsPanel == null) || (_componentsPanel.IsDisposed) || (_componentsPanel.TreeView.IsDisposed)) return;

            // The tree is cleared before the combo box is refilled. The tree is filled again only
            // when a device is picked through DeviceSelectionChanged.
            _componentsPanel.TreeView.Nodes.Clear();
            _componentsPanel.UpdateDevicesComboBox(Devices);
        }

        /// <summary>
        /// Accesses the tools device applications.
        /// </summary>
        /// <returns>Collection of DesignedDeviceApplication</returns>
        private List<DesignedDeviceApplication> Devices
        {
            get
            {
                var devices = new List<DesignedDeviceApplication>();
                if (_view != null)
                {
                    var enumerator = _view.DeviceApplications.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        // The "as" cast adds null to the list for any entry that is not a
                        // DesignedDeviceApplication, so the returned list can contain nulls.
                        devices.Add(enumerator.Current as DesignedDeviceApplication);
                    }
                }
                return devices;
            }
        }

        /// <summary>
        /// Loads the ComponentsTreeNode control with the parameters for the specified device.
        /// </summary>
        private void LoadComponentTreeView(DesignedDeviceApplication device)
        {
            // With no usable view, the tree is only emptied, so no nodes from a stale device stay
            // visible.
            if ((_view == null) || (_view.IsDisposed))
            {
                _componentsPanel.TreeView.Nodes.Clear();
                return;
            }
            {
                try
                {
                    // BeginUpdate and EndUpdate surround the clear and refill so the tree redraws
                    // once. The finally block keeps the tree from being left frozen if AddNodes
                    // throws.
                    _componentsPanel.TreeView.BeginUpdate();
                    _componentsPanel.TreeView.Nodes.Clear();
                    AddNodes(device);
                }
                finally
                {
                    _componentsPanel.TreeView.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Adds parameters to the ComponentsTreeNode control.
        /// </summary>
        private void AddNodes(DesignedDeviceApplication device)
        {
            // A device with no SID document adds nothing, which leaves the tree empty after the
            // clear in LoadComponentTreeView.
            if ((device == null) || (device.SidDocument == null)) return;
            
            // Lookup tables have to be processed first so that this list is filled before
            // ArrayDescriptors are filtered against it further down.
            var arraysToBeExcluded = new List<object>();
            
            #region Process LookupTableDescriptors
            // For example, a lookup table with output array "A" and index arrays "B" and "C" adds
            // a single table node and puts A, B and C in the exclusion list.
            foreach (DictionaryEntry entry in device.SidDocument.LookupTableDescriptors)
            {
                AddToTreeView(entry, device);
                var ltd = (entry.Value as LookupTableDescriptor);
                // We don't add the Output (DependentAxis) or Index (IndependentAxis) Arrays
                // to the ComponentsTree because a LookupTable will be added to the ToolBox.
                arraysToBeExcluded.Add(ltd.OutputArrayDescriptor.Name);
                foreach (ParameterDescriptor indexArrayDescriptor in ltd.IndexArrayDescriptors)
                {
                    arraysToBeExcluded.Add(indexArrayDescriptor.Name);
                }
            }
            #endregion
            #region Process ParameterDescriptors
            // We ignore hidden ParmaeterDescriptors.
            AddToTreeViewIf(
                    device.SidDocument.ParameterDescriptors,
                    device,
                    entry => !(entry.Value as ParameterDescriptor).IsHidden);
            #endregion
            #region Process ArrayDescriptors
            // We don't show Arrays which are part of a LookupTable.
            AddToTreeViewIf(
                    device.SidDocument.ArrayDescriptors,
                    device,
                    entry => !arraysToBeExcluded.Contains(entry.Key));
            #endregion
            #region all others
            // These descriptor groups are added without any filter, in this fixed order.
            AddToTreeViewIf(device.SidDocument.FunctionDescriptors, device);
            AddToTreeViewIf(device.SidDocument.EventStatusDescriptors, device);
            AddToTreeViewIf(device.SidDocument.LogicManagerDescriptors, device);
            AddToTreeViewIf(device.SidDocument.BitVectorEventDescriptors, device);
            AddToTreeViewIf(device.SidDocument.StructureParameterDescriptors, device);
            #endregion
        }

        private void AddToTreeViewIf(IDictionary entries, DesignedDeviceApplication device, Predicate<DictionaryEntry> predicate = null)
        {
            foreach (DictionaryEntry entry in entries)
            {
                // A null predicate accepts every entry.
                if ((predicate == null) || predicate(entry))
                {
                    AddToTreeView(entry, device);
                }
            }
        }
        
        private void AddToTreeView(DictionaryEntry entry, DesignedDeviceApplication device)
        {
            // The cast assumes every dictionary value is an IParameterDescriptor. It throws
            // InvalidCastException for any other type.
            var p = (IParameterDescriptor)entry.Value;
            // The node carries a ToolParameterName built from the device name and the descriptor
            // name. The drag, select and right-click handlers read it back from node.Tag.
            _componentsPanel.TreeView.AddNode(p, new ToolParameterName(device.Name, p.Name));
        }

        #endregion

        #region Selected tree node supprt

        /// <summary>
        /// Recursively add all the leaf descriptor names for and underlying descriptor node.
        /// </summary>
        private void AddLeafDescriptorNames(List<ToolParameterName> descriptorNames, TreeNode node)
        {
            // Parent nodes contribute only their leaves. Dragging a group therefore drags every
            // descriptor under it.
            if (node.Nodes.Count > 0)
            {
                foreach (TreeNode child in node.Nodes)
                {
                    AddLeafDescriptorNames(descriptorNames, child);
                }
            }
            else
            {
                var descriptorName = node.Tag as ToolParameterName;
                if (descriptorName != null)
                {
                    // Duplicates are skipped, so selecting a parent together with one of its
                    // children does not add that leaf twice.
                    if (!descriptorNames.Contains(descriptorName))
                    {
                        descriptorNames.Add(descriptorName);
                    }
                }
            }
        }

        #endregion

        #region Event tree node support

        /// <summary>
        /// This method handles the initiation of a drag and drop event. This will specify the current toolboxItem
        /// which is the custom toolbox item descriptor for the current descriptor selected when Drag and Drop is
        /// selected. It will also specify that the effect of the drag and drop will be to copy the descriptor to the
        /// tool window which it is dropped on.
        /// </summary>
        /// <param name="sender">The component which triggered the event.</param>
        /// <param name="e">The arguments associated with the drag and drop event.</param>
        private void _treeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // The names are gathered from every selected node, not only the node under the mouse,
            // so a multi-select drags as a single group.
            var selectedNodesDescriptors = new List<ToolParameterName>();

            foreach (TreeNode selectedNode in _componentsPanel.TreeView.SelectedNodes)
            {
                //If it is a parent node handle it as such
                AddLeafDescriptorNames(selectedNodesDescriptors, selectedNode);
            }
            
            // Don't start a drag and drop if nothing is available to drag.
            if (selectedNodesDescriptors.Count == 0) return;
 
            // The toolbox item is stored before the drag starts so that GetSelectedToolboxItem and
            // SetCursor can see it while the drop is being handled.
            _currentToolboxItem = ToolKitToolboxItemFactory.CreateToolboxItem(
                            selectedNodesDescriptors,
                            _view,
                            _serviceProvider);
            
            // Start the Drag and Drop
            _componentsPanel.TreeView.DoDragDrop(new DataObject(_currentToolboxItem), DragDropEffects.Copy);

            // Clear toolboxItem selected status, restore Cursor to normal.
            SelectedToolboxItemUsed();
        }

        /// <summary>
        /// This method handles the selection of a node in the components panel.
        /// </summary>
        /// <param name="sender">sender not used.</param>
        /// <param name="e">EventArgs not used.</param>
        private void _treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The preview list is cleared on every selection change, including when more than one
            // node is selected and nothing new is shown.
            ClearComponentsToolStrip();

            // Can't preview multi-select.
            if (_componentsPanel.TreeView.SelectedNodes.Count != 1) return;

            // Parent nodes with no ToolParameterName tag give null here and show no preview.
            var descriptorName = _componentsPanel.TreeView.SelectedNode.Tag as ToolParameterName;
            if (descriptorName != null)
            {
                // The descriptor is looked up again through the view rather than kept on the node,
                // so a device whose descriptors have changed returns null and is skipped.
                var descriptor = _view.DeviceApplications.Descriptor(descriptorName);
                if (descriptor != null)
                {
                    _componentListViewItemBuilder.Build(descriptorName, descriptor, _view);
                }
            }
        }
        
        /// <summary>
        /// This method is a right click context menu for descriptors in the component tree node.
        /// </summary>
        /// <param name="sender">sender not used.</param>
        /// <param name="e">EventArgs e is used to determine where the descriptor is. MouseButtons
        /// is used to deterime whether it was the right mouse button that was clicked and
        /// therefore whether to display the menu or not.</param>
        private void _treeView_MouseDown(object sender, MouseEventArgs e)
        {
            // GetNodeAt is used because MouseDown fires before the tree changes its selection.
            // Setting SelectedNode here makes a right-click act on the node that was clicked.
            var selectedNode = _componentsPanel.TreeView.GetNodeAt(e.X, e.Y);
            _componentsPanel.TreeView.Focus();
            if (selectedNode == null) return;

            // Select the node.
            _componentsPanel.TreeView.SelectedNode = selectedNode;

            if (e.Button == MouseButtons.Right)
            {
                var descriptorName = _componentsPanel.TreeView.SelectedNode.Tag as ToolParameterName;
                if (descriptorName != null)
                {
                    var descriptor = _view.DeviceApplications.Descriptor(descriptorName);
                    if (descriptor != null)
                    {
                        // A new ContextMenuStrip is built on every right-click so its items match
                        // the descriptor that was clicked.
                        var menu = new ContextMenuStrip();
                        _contextMenuBuilder.Build(
                            menu,
                            descriptor,
                            descriptorName,
                            _view);
                        menu.Show(_componentsPanel.TreeView, e.Location);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// This method retrieves the descriptor associated with a node in the component tree viewer.
        /// </summary>
        /// <param name="node">The node in the tree viewer for which to obtain the associated descriptor.</param>
        /// <returns>The associated descriptor.</returns>
        private IParameterDescriptor GetDescriptor(TreeNode node)
        {
            // This is a hard cast, so a node whose Tag is not a ToolParameterName throws
            // InvalidCastException.
            var descriptorProvider = (ToolParameterName)node.Tag;
            return _view.DeviceApplications.Descriptor(descriptorProvider);
        }


        /// <summary>
        /// This method keeps track of which item was selected from the context menu.
        /// </summary>
        /// <param name="sender">Contains which context menu item was pressed.</param>
        /// <param name="e">e is not used.</param>
        private void _contextMenuItem_Click(object sender, EventArgs e)
        {
            // Each menu item's Tag is expected to hold a ToolboxItem. Any other sender or tag
            // throws.
            _currentToolboxItem = (ToolboxItem)((ToolStripMenuItem)sender).Tag;
        }

        /// <summary>
        /// This method clears the component properties widgets from the ComponentsToolStrip object.
        /// </summary>
        private void ClearComponentsToolStrip()
        {
            // The preview list and its builder are left empty until the next single selection.
            _componentListViewItemBuilder.Clear();
        }

        #region IToolboxService implementation

        /// <summary>
        /// The panel raises this with null when the user deselects an item. That path also runs
        /// SelectedToolboxItemUsed, and the assignment below then stores null again.
        /// </summary>
        private void ToolboxItemSelected(ToolboxItem toolboxItem)
        {
            // If a ToolboxItem was selected, clear the selection state in the tree node viewer.
            if (toolboxItem == null)
            {
                SelectedToolboxItemUsed();
            }

            // Remember which ToolboxItem is currently selected.
            _currentToolboxItem = toolboxItem;
        }

        #region Adding
        #region AddLinkedToolboxItem
        /// <summary>
        /// NOT TESTED
        /// Required to support of cancel of drag and drop (ESC key). This method adds the specified toolboxItem to
        /// the set of linked toolboxItems. When this toolboxItem is selected, all previously
        /// selected toolbox items up to and including this one are deselected as items must be
        /// selected in groups from the toolboxItem set.
        /// </summary>
        /// <param name="toolboxItem">The custom toolboxItem which is descriptor specific and contains the constructor info required to drag and drop the correct type.</param>
        /// <param name="category">Indicates from which category to get the toolbox items.</param>
        /// <param name="host">Interface for accessing services between the host (which is the Visual Studio Environment) and the componetsPanelController (toolbox items).</param>
        #pragma warning disable 1027
        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, string category, IDesignerHost host)
        {
        }
        #pragma warning restore 1027
        void IToolboxService.AddLinkedToolboxItem(ToolboxItem toolboxItem, IDesignerHost host)
        {
        }
        #endregion
        #endregion

        #region Serialization Concerns
        /// <summary>
        /// When a descriptor is extracted from the componetsPanelController tree viewer, it must be serialized so that drag and
        /// drop components can access it.
        /// </summary>
        /// <param name="serializedObject">The custom object which was serialized from the components panel, containing the descriptor.</param>
        /// <param name="host">host is not used.</param>
        /// <returns>The deserialized toolboxItem object containing the descriptor.</returns>
        public ToolboxItem DeserializeToolboxItem(object serializedObject, IDesignerHost host)
        {
            // The DesginerForm doesn't handle data objects, so just return the
            // serialized object.
            var dataObject = serializedObject as DataObject;
            // Only a DataObject holding a ToolKitToolboxItem can be deserialized. Anything else
            // returns null, and the host then treats the drop as unsupported.
            if (dataObject == null) return null;

            if (dataObject.GetDataPresent(typeof(ToolKitToolboxItem)))
            {
                return (dataObject.GetData(typeof(ToolKitToolboxItem)) as ToolboxItem);
            }
            return null;
        }

        /// <summary>
        /// Deserializes a tool box item from the specified serialized object. This version of the method is used when no
        /// host is specified.
        /// </summary>
        public ToolboxItem DeserializeToolboxItem(object serializedObject)
        {
            return DeserializeToolboxItem(serializedObject, null);
        }

        /// <summary>
        /// This method serializes the toolboxItem descriptor to a dataobject. Data objects are
        /// a intermediary step required to perform the drag and drop and/or cut and paste actions.
        /// </summary>
        /// <param name="toolboxItem">The descriptor which to serialize to a dataobject.</param>
        /// <returns></returns>
        public object SerializeToolboxItem(ToolboxItem toolboxItem)
        {
            // Neither the Designer or this sample implementation have any rules about
            // how a serialized object is formatted, so just assign the selected one.
            return new DataObject(toolboxItem);
        }
        #endregion

        #region Removing Toolbox Items

        /// <summary>
        /// Removes the specified tool box item from the specified category.
        /// </summary>
        public void RemoveToolboxItem(ToolboxItem toolboxItem, string category)
        {
            // Categories are not supported, so the category argument is ignored.
            RemoveToolboxItem(toolboxItem);
        }


        /// <summary>
        /// Removes the specified toolboxItem from all categories including
        /// ones that have not yet been created.
        /// </summary>
        public void RemoveToolboxItem(ToolboxItem toolboxItem)
        {
        }
        #endregion

        #region Set cursor icon
        #pragma warning disable 1027
        /// <summary>
        /// Gets or sets the Cursor image to be used when the descriptor is being copied and dropped.
        /// This is uses the Cursor set on the selected toolboxItem.
        /// </summary>
        /// <returns>False if the selected toolboxItem contains an invalid Cursor string (there is no selected toolboxItem).</returns>
        public bool SetCursor()
        {
            //first find the Descriptor associated with the current cursor
            if (_rootDesignerView != null)
            {
                //set the cursor on the root designer view
                //if there is currently a toolbox item being used.
                if (_currentToolboxItem != null)
                {
                    // Only a ToolKitToolboxItem carries a custom cursor. Any other toolbox item
                    // still returns true but leaves the cursor as it is.
                    if (_currentToolboxItem is ToolKitToolboxItem)
                    {
                        _rootDesignerView.Cursor = ((ToolKitToolboxItem)_currentToolboxItem).Cursor;
                    }
                    // Returning true tells the designer that a toolbox item is active and the
                    // cursor has been handled.
                    return true;
                }
                else
                {
                    //clear/reset the cursor back to the default (the one associated with the ToolKit)
                    _rootDesignerView.Cursor = Cursors.Default;
                }
            }
            // False is returned both when no item is selected and when there is no designer view.
            return false;
        }

        /// <summary>
        /// NOT TESTED
        /// Adds the specified toolboxItem to the specified category.
        /// </summary>
        /// <param name="toolboxItem">The toolboxItem to add.</param>
        /// <param name="category">The category to which to add the tool box item.</param>
        public void AddToolboxItem(ToolboxItem toolboxItem, string category)
        {
            // The category argument is ignored, the same as in RemoveToolboxItem.
            AddToolboxItem(toolboxItem);
        }

        /// <summary>
        /// NOT TESTED
        /// Adds the specified nontool box item to the ToolboxItemCollection.
        /// </summary>
        /// <param name="toolboxItem">The toolboxItem to add.</param>
        public void AddToolboxItem(ToolboxItem toolboxItem)
        {
            //used for adding nest level tool box item (in the case where a group of descriptors are dragged)
        }
        #endregion

        #region UnSupported (NotImplemented) Methods
        /// <summary>
        /// NOT TESTED - and never will be as we do not support non-toolbox items
        /// Required to adds a creator that can be used to create the specified format using the specified host. A creator can be used
        /// to place objects of the specified format onto the design surface provided by the specified host. Used to add objects
        /// that are not toolbox items (such as a descriptor(s)) onto the form.
        /// </summary>
        /// <param name="creator">The creator that can be used to create new component types based on the format part of the data.</param>
        /// <param name="format">The format of the data for which the given creator provides support.</param>
        /// <param name="host">The host using this creator to generate objects.</param> 
        public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host)
        {
            //nothing needs to be done with this.
        }

        /// <summary>
        /// NOT TESTED
        /// Requred to adds a creator that can be used to create objects specific to the current selection or toolbox state (such as controls).
        /// </summary>
        /// <param name="creator">The creator that can be used to create new component types based on the format part of the data.</param>
        /// <param name="format">The format of the data for which the given creator provides support.</param>
        public void AddCreator(ToolboxItemCreatorCallback creator, string format)
        {
            //nothing needs to be done with this.
        }

        /// <summary>
        /// NOT TESTED
        /// Removes the specified creator that was added to the specified host. Used in a similar fashion to add
        /// and remove toolbox items.
        /// </summary>
        /// <param name="format">The format of the data to be removed.</param>
        /// <param name="host">The host that was being used to creator instances of the specified component format.</param>  
        public void RemoveCreator(string format, IDesignerHost host)
        {
            //nothing needs to be done with this.
        }

        /// <summary>
        /// NOT TESTED
        /// Removes the specified creator.
        /// </summary>
        /// <param name="format">The format of the data to be removed.</param>
        public void RemoveCreator(string format)
        {
            //nothing needs to be done with this.
        }

        /// <summary>
        /// NOT TESTED
        /// IToolboxService.GetSelectedToolboxItem() MSDN:
        /// Gets the toolbox item for the tool that is currently selected.
        /// </summary>
        /// <param name="host">Interface for accessing services between the host (which is the Visual Studio Environment) and the componetsPanelController (toolbox items).</param>
        /// <returns>The current ToolKitToolboxItem.</returns>
        public ToolboxItem GetSelectedToolboxItem(IDesignerHost host)
        {
            return GetSelectedToolboxItem();
        }

        /// <summary>
        /// NOT TESTED
        /// IToolboxService.GetSelectedToolboxItem() MSDN:
        /// Gets the toolbox item for the tool that is currently selected.
        /// </summary>
        /// <returns>The current ToolKitToolboxItem.</returns>
        public ToolboxItem GetSelectedToolboxItem()
        {
            //Returns what ToolboxItemCreator has been selected.
            if (_currentToolboxItem != null)
            {
                return _currentToolboxItem;
            }
            return null;
        }

        /// <summary>
        /// NOT TESTED
        /// IToolboxService.SetSelectedToolboxItem() MSDN 
        /// Required to Sets the specified toolbox item as the selected tool.
        /// </summary>
        /// <param name="toolboxItem">the ToolboxItem which contains the selected tool.</param> 
        public void SetSelectedToolboxItem(ToolboxItem toolboxItem)
        {
            _currentToolboxItem = toolboxItem;
        }


        #region IsToolBoxItem/IsSupported
        /// <summary>
        /// NOT TESTED
        /// Determines whether the specified object is of the appropriate format for this service implementation.
        /// </summary>
        /// <param name="serializedObject">An object that may contain a ToolboxItem.</param>
        /// <param name="filterAttributes">The attributes to filter on.</param>
        /// <returns>false since this ToolkitToolboxItem is not supported.</returns>
        public bool IsSupported(object serializedObject, ICollection filterAttributes)
        {
            // Returning false makes the designer treat serialized objects as unsupported by this
            // service.
            return false;
        }

        #pragma warning disable 1027
        bool IToolboxService.IsSupported(object serializedObject, IDesignerHost host)
        {
            return false;
        }

        /// <summary>
        /// Called by the self to inform it that the selected toolbox item has been used and is available again.
        /// </summary>
        public void SelectedToolboxItemUsed()
        {
            // Clearing this resets SetCursor to the default cursor on its next call, and makes
            // GetSelectedToolboxItem return null.
            _currentToolboxItem = null;
        }

        /// <summary>
        /// NOT TESTED
        /// Determines whether the specified object contains a ToolboxItem.
        /// </summary>
        /// <param name="serializedObject">An object that may contain a ToolboxItem.</param>
        /// <param name="host">The host that this service implementation is working with.</param>
        /// <returns>false since this ToolKitToolboxItem is not supported.</returns>
        public bool IsToolboxItem(object serializedObject, IDesignerHost host)
        {
            return false;
        }

        /// <summary>
        /// NOT TESTED
        /// Determines whether the specified object contains a ToolboxItem.
        /// </summary>
        /// <param name="serializedObject">An object that may contain a ToolboxItem.</param>
        /// <returns>false since this ToolkitToolboxItem is not supported.</returns>
        public bool IsToolboxItem(object serializedObject)
        {
            return false;
        }
        #pragma warning restore 1027
        #endregion

        #region Category Support
        /// <summary>
        /// NOT TESTED - and never will be graded as pass, no categories are required
        /// Required to support gets or sets the currently selected toolbox item category.
        /// </summary>
        public string SelectedCategory
        {
            get
            {
                return null;
            }
            set
            {
                //Do nothing, no category support is needed
            }
        }
        #endregion

        #region toolbox item "group" interfaces
        /// <summary>
        /// NOT TESTED
        /// Gets the toolbox item collection associated with the specified design host. This version of the method is used when a designer host is
        /// specified.
        /// </summary>
        /// <param name="category">host specific</param>
        /// <param name="host">The IDesignerHost to get the toolbox items for.</param>
        /// <returns>The current collection of toolboxItems which has a single designer host available.</returns>
        public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host)
        {
            return GetToolboxItems();
        }

        /// <summary>
        /// NOT TESTED
        /// Gets the toolBoxItemCollection associated with the specified category.
        /// </summary>
        /// <param name="category">Indicates from which category to get the toolbox items.</param>
        /// <returns>The collection of toolbox items associated with the specified category</returns>
        public ToolboxItemCollection GetToolboxItems(string category)
        {
            return GetToolboxItems();
        }

        /// <summary>
        /// NOT TESTED
        /// Gets the toolbox item collection associated with the specified design host.
        /// </summary>
        /// <param name="host">The IDesignerHost to get the toolbox items for.</param>
        /// <returns>The current collection of toolboxItems which has a null designer host available.</returns>
        public ToolboxItemCollection GetToolboxItems(IDesignerHost host)
        {
            return GetToolboxItems();
        }

        /// <summary>
        /// NOT TESTED
        /// Gets all toolbox items available.
        /// </summary>
        /// <returns>The current collection of toolboxItems, taken from the available components list.</returns>
        public ToolboxItemCollection GetToolboxItems()
        {
            //assumes all toolboxItems are of type toolBoxItem
            //Return what ToolboxItemCreator is available.
            var availableComponents = _componentsPanel.AvailableComponents;
            // Every ListViewItem Tag is cast to ToolboxItem. A null Tag gives a null entry, and
            // any other type throws.
            var toolboxItems = new ToolboxItem[availableComponents.Count];
            var i = 0;
            foreach (ListViewItem lvi in availableComponents)
            {
                toolboxItems[i] = (ToolboxItem) lvi.Tag;
                i++;
            }
            return new ToolboxItemCollection(toolboxItems);
        }
        #endregion

        #endregion

        #region Unimplemented, because these toolbox categories are never used.
        
        /// <summary>
        /// NOT TESTED and never will be graded as pass, no categories are used 
        /// Gets the names of the available toolbox categories.
        /// </summary>
        public CategoryNameCollection CategoryNames
        {
            get
            {
                return null;
            }
        }
        #pragma warning restore 1027 
        #endregion
        #endregion

        /// <summary>
        /// Refresh method required by IToolboxService interface, but unused.
        /// </summary>
        public void Refresh()
        {
        }

        private ComponentsPanel _componentsPanel;
        private Control _rootDesignerView;
        private IView _view;
        private ContextMenuBuilder _contextMenuBuilder;
        private ToolboxItem _currentToolboxItem;
        private ComponentListViewItemBuilder _componentListViewItemBuilder;
        private readonly IServiceProvider _serviceProvider;
    }
}
