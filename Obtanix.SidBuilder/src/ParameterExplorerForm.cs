/*
 * Shows a SID document's parameters and event statuses, and its spec document's computed
 * parameters, as two sorted trees on separate tabs that items are dragged out of. Initialize must
 * be called first: it stores both documents, fills the object tree, then the computed tree, while
 * ComputedDescriptorsChanged rebuilds only the computed tree. Both trees share one drag path,
 * which gathers the Tag of every leaf under the selected nodes. Find and Find Next search only the
 * object tree, and closing the window hides it instead of disposing it.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.Sid;

namespace Obtanix.SidBuilder
{
    internal partial class ParameterExplorerForm : System.Windows.Forms.Form
    {
        private ISidDocument _sidDocument;
        private Specification.SidSpecDocument _sidSpecDocument;
        /// <summary>
        /// Stays null until a Find dialog ends with OK, so Find Next does nothing before the first
        /// search; each new search replaces it.
        /// </summary>
        private FindItemClass _findItemClass = null;

        public ParameterExplorerForm()
        {
            InitializeComponent();
        }

        public void Initialize(ISidDocument sidDocument, Specification.SidSpecDocument sidSpecDocument)
        {
            _sidDocument = sidDocument;
            _sidSpecDocument = sidSpecDocument;

            // Parameter and event-status descriptors go into the same tree, and layout is
            // suspended around the additions so the tree is not laid out again for each node.
            _objectFileTreeView.Nodes.Clear();
            _objectFileTreeView.SuspendLayout();

            foreach (IParameterDescriptor descriptor in _sidDocument.ParameterDescriptors.Values)
            {
                _objectFileTreeView.AddNode(descriptor);
            }

            foreach (IParameterDescriptor descriptor in _sidDocument.EventStatusDescriptors.Values)
            {
                _objectFileTreeView.AddNode(descriptor);
            }

            _objectFileTreeView.ResumeLayout();

            RefreshComputedItemsTreeView();
        }

        private void RefreshComputedItemsTreeView()
        {
            // The tree is rebuilt from scratch, so calling this again after the spec document
            // changes leaves no stale nodes.
            _computedItemsTreeView.Nodes.Clear();
            _computedItemsTreeView.SuspendLayout();

            foreach (SpecItemDescriptor descriptor in _sidSpecDocument.ComputedParamDescriptors.Values)
            {
                _computedItemsTreeView.AddNode(descriptor, descriptor.Name);
            }

            _computedItemsTreeView.ResumeLayout();
        }

        /// <summary>
        /// Recurses down to leaves and adds only their Tag, so dragging a branch yields its leaf
        /// descriptors, not the branch itself. Example: a node with children A (which has child A1)
        /// and B adds A1's tag, then B's.
        /// </summary>
        private void AddLeafDescriptors(ArrayList descriptors, TreeNode node)
        {
            if (node.Nodes.Count > 0)
            {
                for (int i = 0; i < node.Nodes.Count; i++)
                {
                    AddLeafDescriptors(descriptors, node.Nodes[i]);
                }
            }
            else
            {
                descriptors.Add(node.Tag);
            }
        }

        private void FileCloseMenuItem_Click(object sender, System.EventArgs e)
        {
            Hide();
        }

        private void EditFindMenuItem_Click(object sender, System.EventArgs e)
        {
            FindDialog findDialog = new FindDialog();
            if (findDialog.ShowDialog(this) == DialogResult.OK)
            {
                _findItemClass = new FindItemClass( _objectFileTreeView, findDialog.GetFindString(), this );
            }
        }

        private void EditFindNextMenuItem_Click(object sender, System.EventArgs e)
        {
            if (_findItemClass != null)
            {
                _findItemClass.FindNext();
            }
        }

        /// <summary>
        /// Cancelling and hiding keeps the form and both filled trees alive, so it can be shown
        /// again without another Initialize.
        /// </summary>
        private void AllItemsExplorerForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // prevent closing
            e.Cancel = true;
            Hide();
        }

        private void ObjectFileTreeView_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
        {
            // The drag data is an ArrayList of leaf tags from every node in SelectedNodes, offered
            // for copy or move; the drop target picks the effect.
            ArrayList descriptors = new ArrayList();
            foreach (TreeNode node in _objectFileTreeView.SelectedNodes)
            {
                AddLeafDescriptors(descriptors, node);
            }
            _objectFileTreeView.DoDragDrop(descriptors, System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Move);
        }

        private void ObjectFileTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            _objectFileTreeView.Focus();          // Focus when clicked...
            // Selects the node under the pointer on press so the selection follows the click
            // before a drag starts; a press on empty space leaves the selection as it was.
            TreeNode node = _objectFileTreeView.GetNodeAt(e.X, e.Y);
            if (node == null)           // null means they clicked in no mansmans land.
            {
                return;             // get out before we damage something.
            }
            _objectFileTreeView.SelectedNode = node;        // set selected node when user clicks
        }

        private void TabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Edit is enabled only on the Available Parameters tab because the find object is
            // built over the object tree alone.
            _editToolStripMenuItem.Enabled = (_tabControl1.SelectedTab == _availParamsTabPage);
        }

        private void ComputedItemsTreeView_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
        {
            ArrayList descriptors = new ArrayList();
            foreach (TreeNode node in _computedItemsTreeView.SelectedNodes)
            {
                AddLeafDescriptors(descriptors, node);
            }
            _computedItemsTreeView.DoDragDrop(descriptors, System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Move);
        }

        private void ComputedItemsTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            _computedItemsTreeView.Focus();         // focus when clicked
            TreeNode node = _computedItemsTreeView.GetNodeAt(e.X, e.Y);
            if (node == null)           // null means they clicked in no mansmans land.
            {
                return;             // get out before we damage something.
            }
            _computedItemsTreeView.SelectedNode = node;     // set selected node when user clicks
        }

        public void ComputedDescriptorsChanged()
        {
            // Called when the spec document's computed descriptors change; the object tree is left
            // untouched.
            RefreshComputedItemsTreeView();
        }
    }
}
