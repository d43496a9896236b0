/*
 * A WinForms control that shows a spec document's groups as a tree of folder nodes with parameter
 * items as children, and edits those groups. Initialize rebuilds the tree from the
 * SidSpecDocument, keeping only items that resolve against the ISidDocument. Selection feeds the
 * property grid. Adding, removing, renaming and drag-drop each change GroupDescriptors or a
 * group's ParameterNames and then set HasChanged. Top-level nodes are matched to groups by their
 * text as the dictionary key, so node text and key must stay in step. ItemAddedListener must be
 * set before a plain ParameterDescriptor is dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Properties;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using AccessType = Obtanix.SidBuilder.Specification.AccessType;
using EventStatusDescriptor = Obtanix.Sid.Descriptors.EventStatusDescriptor;

namespace Obtanix.SidBuilder
{
	internal class GroupsPanel : UserControl
	{
		/// <summary>
		/// Receives a descriptor wrapped from a dropped parameter; whatever it returns is the
		/// descriptor placed in the group and tagged on the new node.
		/// </summary>
		public delegate SpecItemDescriptor ItemAddedListenerDelegate(SpecItemDescriptor descriptor);
		/// <summary>
		/// These indexes match the order the images are added in the constructor: 0 closed folder,
		/// 1 open folder, 2 item square.
		/// </summary>
		private static int _closedFolderImageIndex = 0;
		private static int _openFolderImageIndex = 1;
		private static int _itemImageIndex = 2;

		private SidSpecDocument _sidSpecDocument;
		private ItemAddedListenerDelegate _itemAddedListener;
		private System.ComponentModel.IContainer _components;
		private Label _headerLabel;
		private PropertyGrid _itemPropertyGrid;
		private Panel _centerPanel;
		private MultiSelectTreeView _groupsTreeView;
		private Button _removeButton;
		private Button _addButton;
		private Splitter _groupsSplitter;

		public GroupsPanel()
		{
			InitializeComponent();

			_groupsTreeView.ImageList = new ImageList();
			_groupsTreeView.ImageList.ColorDepth = ColorDepth.Depth32Bit;
			_groupsTreeView.ImageList.ImageSize = new Size(16, 16);
			_groupsTreeView.ImageList.Images.Add(Resources.ClosedFolder);
			_groupsTreeView.ImageList.Images.Add(Resources.OpenFolder);
			_groupsTreeView.ImageList.Images.Add(Resources.BlueSquare);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is disposed only on an explicit Dispose, not during
			// finalization.
			if( disposing )
				if(_components != null)
					_components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._headerLabel = new System.Windows.Forms.Label();
			this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
			this._centerPanel = new System.Windows.Forms.Panel();
			this._groupsTreeView = new MultiSelectTreeView();
			this._removeButton = new System.Windows.Forms.Button();
			this._addButton = new System.Windows.Forms.Button();
			this._groupsSplitter = new System.Windows.Forms.Splitter();
			this._centerPanel.SuspendLayout();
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
			this._headerLabel.Text = "Groups";
			// 
			// _itemPropertyGrid
			// 
			this._itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
			this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this._itemPropertyGrid.Location = new System.Drawing.Point(284, 25);
			this._itemPropertyGrid.Name = "_itemPropertyGrid";
			this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this._itemPropertyGrid.Size = new System.Drawing.Size(200, 339);
			this._itemPropertyGrid.TabIndex = 24;
			this._itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);
			// 
			// _centerPanel
			// 
			this._centerPanel.Controls.Add(this._groupsTreeView);
			this._centerPanel.Controls.Add(this._removeButton);
			this._centerPanel.Controls.Add(this._addButton);
			this._centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._centerPanel.Location = new System.Drawing.Point(0, 25);
			this._centerPanel.Name = "_centerPanel";
			this._centerPanel.Size = new System.Drawing.Size(284, 339);
			this._centerPanel.TabIndex = 25;
			// 
			// _groupsTreeView
			// 
			this._groupsTreeView.AllowDrop = true;
			this._groupsTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._groupsTreeView.HideSelection = false;
			this._groupsTreeView.Location = new System.Drawing.Point(0, 1);
			this._groupsTreeView.Name = "_groupsTreeView";
			this._groupsTreeView.Size = new System.Drawing.Size(284, 300);
			this._groupsTreeView.Sorted = true;
			this._groupsTreeView.TabIndex = 30;
			this._groupsTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this._groupsTreeView_DragDrop);
			this._groupsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._groupsTreeView_AfterSelect);
			this._groupsTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this._groupsTreeView_DragEnter);
			this._groupsTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this._groupsTreeView_KeyDown);
			// 
			// _removeButton
			// 
			this._removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._removeButton.Enabled = false;
			this._removeButton.Location = new System.Drawing.Point(88, 310);
			this._removeButton.Name = "_removeButton";
			this._removeButton.Size = new System.Drawing.Size(72, 24);
			this._removeButton.TabIndex = 29;
			this._removeButton.Text = "Remove";
			this._removeButton.Click += new System.EventHandler(this._removeButton_Click);
			// 
			// _addButton
			// 
			this._addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._addButton.Location = new System.Drawing.Point(8, 310);
			this._addButton.Name = "_addButton";
			this._addButton.Size = new System.Drawing.Size(72, 24);
			this._addButton.TabIndex = 28;
			this._addButton.Text = "New Group";
			this._addButton.Click += new System.EventHandler(this._addButton_Click);
			// 
			// _groupsSplitter
			// 
			this._groupsSplitter.Dock = System.Windows.Forms.DockStyle.Right;
			this._groupsSplitter.Location = new System.Drawing.Point(281, 25);
			this._groupsSplitter.Name = "_groupsSplitter";
			this._groupsSplitter.Size = new System.Drawing.Size(3, 339);
			this._groupsSplitter.TabIndex = 26;
			this._groupsSplitter.TabStop = false;
			// 
			// GroupsPanel
			// 
			this.Controls.Add(this._groupsSplitter);
			this.Controls.Add(this._centerPanel);
			this.Controls.Add(this._itemPropertyGrid);
			this.Controls.Add(this._headerLabel);
			this.Name = "GroupsPanel";
			this.Size = new System.Drawing.Size(484, 364);
			this._centerPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion Component Designer generated code

		/// <summary>
		/// Clears the tree and grid, then makes one node per group. Names that resolve to no usable
		/// descriptor are dropped from the group's ParameterNames, so this call also changes the
		/// spec document.
		/// </summary>
		public void Initialize(SidSpecDocument sidSpecDocument, ISidDocument sidDocument)
		{
			_sidSpecDocument = sidSpecDocument;
			_groupsTreeView.Nodes.Clear();
			_itemPropertyGrid.SelectedObject = null;

			// groups
			foreach (GroupDescriptor groupDescriptor in _sidSpecDocument.GroupDescriptors.Values)
			{
				TreeNode groupNode = new TreeNode(groupDescriptor.Name);
				groupNode.ImageIndex = _closedFolderImageIndex;
				groupNode.SelectedImageIndex = _openFolderImageIndex;
				groupNode.Tag = groupDescriptor;

				ArrayList badNames = new ArrayList();

				// group items
				foreach (ParameterName itemName in groupDescriptor.ParameterNames)
				{
					SpecItemDescriptor itemDescriptor = null;
					// A name present in the device document is looked up among all spec
					// parameters.
					if (sidDocument.ParameterDescriptors[itemName] != null)
					{
						itemDescriptor = _sidSpecDocument.AllParameterDescriptors[itemName] as SpecItemDescriptor;
					}

					if (itemDescriptor == null) 
					{
						// As a fallback, a computed descriptor counts only if the parameter its
						// expression reads exists in the device document.
						itemDescriptor = _sidSpecDocument.ComputedParamDescriptors[itemName] as SpecItemDescriptor;
						if (itemDescriptor != null
							&& itemDescriptor is ComputedParameterDescriptor
                            && sidDocument.ParameterDescriptors[((ComputedParameterDescriptor)itemDescriptor).ExpressionDescriptor.ParameterName] == null) 
						{
							itemDescriptor = null;
						}
					}

					if (itemDescriptor != null)
					{
						TreeNode itemNode = new TreeNode(itemName.EscapedName);
						groupNode.Nodes.Add(itemNode);
						itemNode.Tag = itemDescriptor;
						itemNode.ImageIndex = _itemImageIndex;
						itemNode.SelectedImageIndex = _itemImageIndex;
					} 
					else 
					{
						badNames.Add(itemName); // don't remove here, causes collection modification problems.
					}
				}

				// Names are removed only after the loop over ParameterNames has finished.
				foreach (ParameterName badName in badNames)
				{
					groupDescriptor.ParameterNames.Remove(badName);
				}

				_groupsTreeView.Nodes.Add(groupNode);
			}

			// Selecting the first node raises AfterSelect, which fills the property grid.
			if (_groupsTreeView.Nodes.Count > 0) {
				_groupsTreeView.SelectedNode = _groupsTreeView.Nodes[0];
			}

			// Enabled whenever any group exists, regardless of the current selection.
			_removeButton.Enabled = _sidSpecDocument.GroupDescriptors.Count > 0;
		}

		// event handlers

		private void _groupsTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Group nodes are resolved through the dictionary by node text, and item nodes through
			// their Tag. If more than one group is selected, the grid is cleared. For example, one
			// group plus two items shows three objects, but two groups show nothing.
			ArrayList selectedObjects = new ArrayList();

			int groupCount = 0;
			foreach (TreeNode node in _groupsTreeView.SelectedNodes)
			{
				if (node.Parent == null)
				{
					selectedObjects.Add(_sidSpecDocument.GroupDescriptors[node.Text]);
					groupCount++;
				}
				else
				{
					selectedObjects.Add(node.Tag);
				}
			}

			_itemPropertyGrid.SelectedObjects = groupCount > 1 ? null : selectedObjects.ToArray();
		}

		private void _addButton_Click(object sender, EventArgs e)
		{
			// Starts from the node count and counts up until the name is free. With 3 groups it
			// tries "Group 3", and if that is taken it tries "Group 4".
			int count = _groupsTreeView.Nodes.Count;
			string groupName = "Group " + count;

			while (_sidSpecDocument.GroupDescriptors.ContainsKey(groupName))
			{
				count++;
				groupName = "Group " + count;
			}

			// Add the group to the document.
			GroupDescriptor group = new GroupDescriptor(groupName, GroupDescriptor.GroupType.Simple,
				new List<ParameterName>());
			_sidSpecDocument.GroupDescriptors.Add(groupName, group);

			// Select node on treeview.
			TreeNode node = new TreeNode(groupName);
			node.Tag = group;
			_groupsTreeView.Nodes.Add(node);
			node.ImageIndex = _closedFolderImageIndex;
			node.SelectedImageIndex = _openFolderImageIndex;
			_groupsTreeView.SelectedNode = node;
			_groupsTreeView.Select();

			_removeButton.Enabled = _sidSpecDocument.GroupDescriptors.Count > 0;

			NotifyDataChanged();
		}

		private void NotifyDataChanged()
		{
			_sidSpecDocument.HasChanged = true;
		}

		private void _removeButton_Click(object sender, EventArgs e)
		{
			Remove();
		}

		private void Remove()
		{
			// The selection is copied first, so removing nodes cannot disturb the enumeration.
			TreeNode[] toDelete = new TreeNode[_groupsTreeView.SelectedNodes.Count];
			_groupsTreeView.SelectedNodes.CopyTo(toDelete);
			foreach (TreeNode node in toDelete)
			{
				// Cleared before each removal so the grid never keeps showing a removed
				// descriptor.
				_itemPropertyGrid.SelectedObject = null;
				if (node.Parent != null)
				{
					// items in a group
					GroupDescriptor group = (GroupDescriptor)node.Parent.Tag;
					// An item is removed from its parent group by the descriptor's Name.
					group.ParameterNames.Remove(((SpecItemDescriptor)node.Tag).Name);
				}
				else
				{
					// the group itself
					_sidSpecDocument.GroupDescriptors.Remove(node.Text);
				}
				_groupsTreeView.Nodes.Remove(node);
			}

			_removeButton.Enabled = _sidSpecDocument.GroupDescriptors.Count > 0;

			NotifyDataChanged();
		}
        
		private void _itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			// By the time this runs, the grid has already written the new name into the
			// descriptor. So ContainsKey checks the new name against the existing keys.
			if(e.ChangedItem.Label.Equals("Name")
				&& _groupsTreeView.SelectedNodes[0].Parent == null) // is a group
			{
				GroupDescriptor groupDescriptor = (GroupDescriptor)_groupsTreeView.SelectedNode.Tag;

				if(_sidSpecDocument.GroupDescriptors.ContainsKey(groupDescriptor.Name))
				{
					MessageBox.Show(this, "Group name already exists.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
					// On a clash, the old name is restored and the dictionary is left unchanged.
					groupDescriptor.Name = (string) e.OldValue;
					_itemPropertyGrid.Refresh();
					return;
				} 

				// The group is re-keyed under its new name, and the node text is updated so later
				// lookups by node text still find it.
				_sidSpecDocument.GroupDescriptors.Remove((string) e.OldValue);
				_sidSpecDocument.GroupDescriptors.Add(groupDescriptor.Name, groupDescriptor);
				_groupsTreeView.SelectedNode.Text = (string)e.ChangedItem.Value;
			}

			NotifyDataChanged();
		}

		private void _groupsTreeView_DragEnter(object sender, DragEventArgs e)
		{
			// Refuses the drop if any dragged entry is an EventStatusDescriptor. Any other data,
			// including non-ArrayList data, shows Copy.
			if (e.Data.GetDataPresent(typeof(ArrayList)))
			{
				foreach (object datum in (ArrayList)e.Data.GetData(typeof(ArrayList)))
				{
					if (datum is EventStatusDescriptor)
					{
						e.Effect = DragDropEffects.None;
						return;
					}
				}
			}
			
			e.Effect = DragDropEffects.Copy;
		}

		private void _groupsTreeView_DragDrop(object sender, DragEventArgs e)
		{
			ArrayList dragData = (ArrayList)e.Data.GetData(typeof(ArrayList));
			// The target is the currently selected node, not the node under the cursor. If an item
			// is selected, its parent group is used.
			if (dragData == null || _groupsTreeView.SelectedNode == null)
			{
				return;
			}
			TreeNode groupTreeNode = _groupsTreeView.SelectedNode;
			if (_groupsTreeView.SelectedNode.Parent != null)
			{
				groupTreeNode = _groupsTreeView.SelectedNode.Parent;
			}

			GroupDescriptor group = _sidSpecDocument.GroupDescriptors[groupTreeNode.Text];

			foreach (object descriptor in dragData)
			{
				SpecItemDescriptor sidItemInfo;
				if (descriptor is ParameterDescriptor) // a regular parameter
				{
					// Plain parameters are wrapped and sent through the listener. If the listener
					// is unset, this throws a NullReferenceException.
					sidItemInfo = _itemAddedListener(new SpecItemDescriptor((ParameterDescriptor)descriptor, _sidSpecDocument));
				}
				else if (descriptor is SpecItemDescriptor) // a combo descriptor
				{
					// Already-wrapped descriptors are added as they are.
					sidItemInfo = (SpecItemDescriptor)descriptor;
				}
				else // other things we don't do anything for
				{
					continue;
				}

				// Program-only and device-only write access become ReadWrite once the item is added to a
				// group.
				if (sidItemInfo.Access == AccessType.ProgramOnlyWrite 
					|| sidItemInfo.Access == AccessType.DeviceOnlyWrite
					|| sidItemInfo.Access == AccessType.DeviceOnlyHiddenWrite)
				{
					sidItemInfo.Access = AccessType.ReadWrite;
				}

				// Names already in the group are not filtered, so dropping the same item twice
				// gives two entries and two nodes.
				group.ParameterNames.Add(sidItemInfo.Name);
				
				TreeNode itemNode = new TreeNode(sidItemInfo.Name.DisplayName);
				groupTreeNode.Nodes.Add(itemNode);
				itemNode.ImageIndex = _itemImageIndex;
				itemNode.SelectedImageIndex = _itemImageIndex;
				itemNode.Tag = sidItemInfo;
			}

			// Expanded so the newly added items are visible.
			groupTreeNode.Expand();
			NotifyDataChanged();
		}

		private void _groupsTreeView_KeyDown(object sender, KeyEventArgs e)
		{
			// Delete behaves like the Remove button. With nothing selected, it removes nothing but
			// still sets HasChanged.
			if (e.KeyCode == Keys.Delete)
			{
				Remove();
			}
		}

		/// <summary>
		/// Gets and sets the ItemAddedListener. This must be set.
		/// </summary>
		public ItemAddedListenerDelegate ItemAddedListener
		{
			set
			{
				_itemAddedListener = value;
			}
		}

		public void ItemRemoved(ParameterName itemName)
		{
			foreach (TreeNode node in _groupsTreeView.Nodes)
			{
				// Walks backwards so that removing a child does not shift the indexes still to be
				// visited. Only direct children of top-level groups are checked.
				for (int i = node.Nodes.Count - 1; i >= 0; i--)
				{
					TreeNode item = node.Nodes[i];
					// Tags hold descriptors, so their names are compared with the ParameterName.
					if(((SpecItemDescriptor)item.Tag).Name.Equals(itemName))
					{
						((GroupDescriptor)node.Tag).ParameterNames.Remove(itemName);
						item.Remove();
					}
				}
			}

			NotifyDataChanged();
		}

		public bool IsOkToRemoveItem(ParameterName itemName)
		{
			// Always true, so no item is ever blocked from removal.
			return true;
		}
	}
}
