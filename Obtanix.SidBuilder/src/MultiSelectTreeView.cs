/*
 * Extends TreeView with a multi-node selection kept in its own list and shown by setting node
 * colors to the system highlight colors. OnBeforeSelect and OnAfterSelect read the modifier keys:
 * Control toggles one node, Shift adds a range from an anchor node, and a plain selection replaces
 * the list. OnMouseUp then collapses the list to the clicked node on a plain click. Modifiers are
 * compared for equality, so Control and Shift held together count as neither. Nodes are unpainted
 * before removal, because PaintSelectedNodes only colors nodes still in the list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.SidBuilder
{
    /// <summary>
    /// A tree view that allows the user to select multiple nodes
    /// </summary>
    public class MultiSelectTreeView : TreeView
    {
        List<TreeNode> _selectedNodes = new List<TreeNode>();
        /// <summary>
        /// This is the anchor for Shift ranges. It is set on any non-Shift selection and moves to
        /// the last Shift-selected node.
        /// </summary>
        TreeNode _firstNode;

        /// <summary>
        /// Gets or sets the list of currently selected nodes
        /// </summary>
        public List<TreeNode> SelectedNodes
        {
            get
            {
                ValidateSelectedNodes();

                return this._selectedNodes;
            }

            set
            {
                this.RemovePaintFromNodes();

                // The old list is emptied only when a different list is assigned. The new list is
                // kept by reference, so later changes the caller makes to it change the selection.
                if (!ReferenceEquals(this._selectedNodes, value))
                {
                    this._selectedNodes.Clear();
                }
                this._selectedNodes = value;

                this.PaintSelectedNodes();
            }
        }

        private void ValidateSelectedNodes()
        {
            TreeNode[] nodes = new TreeNode[this._selectedNodes.Count];
            // The loop works on a copy because removing from the list while enumerating it would
            // throw. Nodes whose TreeView is no longer this tree are dropped.
            this._selectedNodes.CopyTo(nodes);

            foreach (TreeNode node in nodes)
            {
                if (node.TreeView != this)
                {
                    this._selectedNodes.Remove(node);
                }
            }
        }

        /// <summary>
        /// Processes Before Select events
        /// </summary>
        /// <param name="e">tree view cancel event arguments</param>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);

            bool control = (ModifierKeys == Keys.Control);
            bool shift = (ModifierKeys == Keys.Shift);

            if (control && _selectedNodes.Contains(e.Node))
            {
                // Control on an already selected node deselects it. The native selection is
                // cancelled, every node is unpainted, that node is removed and the rest are
                // repainted.
                e.Cancel = true;

                this.RemovePaintFromNodes();
                _selectedNodes.Remove(e.Node);
                this.PaintSelectedNodes();

                return;
            }

            if (!shift)
            {
                _firstNode = e.Node;
            }
        }

        /// <summary>
        /// Processes After Select events
        /// </summary>
        /// <param name="e">tree view event arguments</param>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            bool control = (ModifierKeys == Keys.Control);
            bool shift = (ModifierKeys == Keys.Shift);

            if (control)
            {
                if (!_selectedNodes.Contains(e.Node))
                {
                    _selectedNodes.Add(e.Node);
                }
                else
                {
                    this.RemovePaintFromNodes();
                    _selectedNodes.Remove(e.Node);
                }

                this.PaintSelectedNodes();
            }

            else if (shift)
            {
                Queue<TreeNode> queue = new Queue<TreeNode>();

                TreeNode start = _firstNode ?? e.Node;
                TreeNode end = e.Node;

                // IsParent is also true for the same node. If the clicked node is an ancestor of
                // the anchor, the two are swapped so start is always the ancestor.
                bool isChild = IsParent(start, end);

                if (!isChild)
                {
                    isChild = IsParent(end, start);

                    if (isChild)
                    {
                        TreeNode node = start;
                        start = end;
                        end = node;
                    }
                }

                if (isChild)
                {
                    // The walk goes from the descendant up to and including the ancestor. For
                    // example, anchor A and clicked grandchild C under B adds C, B and A.
                    for (TreeNode node = end; node != start.Parent; node = node.Parent)
                    {
                        if (!_selectedNodes.Contains(node))
                        {
                            queue.Enqueue(node);
                        }
                    }
                }
                else if ((start.Parent == null && end.Parent == null)
                    || (start.Parent != null && start.Parent.Nodes.Contains(end)))
                {
                    // Siblings are ranged by index, lower index first. An anchor at index 4 and a
                    // click at index 1 adds the nodes at 1, 2, 3 and 4 by following NextNode.
                    int startIndex = start.Index;
                    int endIndex = end.Index;

                    if (endIndex < startIndex)
                    {
                        TreeNode node = start;
                        start = end;
                        end = node;

                        startIndex = start.Index;
                        endIndex = end.Index;
                    }

                    TreeNode nextNode = start;
                    for (int index = startIndex; index <= endIndex; index++)
                    {
                        if (!_selectedNodes.Contains(nextNode))
                        {
                            queue.Enqueue(nextNode);
                        }

                        nextNode = nextNode.NextNode;
                    }
                }
                else
                {
                    // Nodes in unrelated branches give no range, so only the two endpoints are
                    // added.
                    if (!_selectedNodes.Contains(start))
                    {
                        queue.Enqueue(start);
                    }

                    if (!_selectedNodes.Contains(end))
                    {
                        queue.Enqueue(end);
                    }
                }

                _selectedNodes.AddRange(queue);
                this.PaintSelectedNodes();

                this._firstNode = e.Node;
            }

            else if (!_selectedNodes.Contains(e.Node))
            {
                // A plain selection of an unlisted node replaces the list, and that node is not
                // painted here. Selecting a node that is already listed leaves the list unchanged.
                if (_selectedNodes.Count > 0)
                {
                    this.RemovePaintFromNodes();
                    this._selectedNodes.Clear();
                }

                _selectedNodes.Add(e.Node);
            }

            base.OnAfterSelect(e);
        }      

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            bool control = (ModifierKeys == Keys.Control);
            bool shift = (ModifierKeys == Keys.Shift);

            TreeNode node = this.GetNodeAt(e.Location);

            // A plain click on a node leaves only that node in the list. This also collapses a
            // multi-selection when the clicked node was already listed and OnAfterSelect kept it.
            if (!control && !shift && node != null)
            {
                if (this._selectedNodes.Count > 0)
                {
                    this.RemovePaintFromNodes();
                    this._selectedNodes.Clear();
                }

                this._selectedNodes.Add(node);
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Returns true when parentNode is childNode or one of its ancestors. It walks the Parent
        /// chain until it finds a match or passes the root.
        /// </summary>
        private bool IsParent(TreeNode parentNode, TreeNode childNode)
        {
            if (parentNode == childNode)
            {
                return true;
            }

            TreeNode parent = childNode;
            bool retVal = false;

            while (!retVal && parent != null)
            {
                parent = parent.Parent;
                retVal = (parent == parentNode);
            }

            return retVal;
        }

        private void PaintSelectedNodes()
        {
            foreach (TreeNode node in this._selectedNodes)
            {
                node.BackColor = SystemColors.Highlight;
                node.ForeColor = SystemColors.HighlightText;
            }
        }

        private void RemovePaintFromNodes()
        {
            // Validating first ensures the first node's TreeView is this tree before its colors
            // are read.
            this.ValidateSelectedNodes();
            if (this._selectedNodes.Count == 0)
            {
                return;
            }

            TreeNode firstNode = this._selectedNodes[0];

            Color uiPageBackColor = firstNode.TreeView.BackColor;
            Color uiPageForeColor = firstNode.TreeView.ForeColor;

            // The tree's own colors are restored, but the list is not changed; callers remove or
            // clear nodes afterwards.
            foreach (TreeNode node in this._selectedNodes)
            {
                node.BackColor = uiPageBackColor;
                node.ForeColor = uiPageForeColor;
            }
        }
    }
}
