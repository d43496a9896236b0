/*
 * Keeps an observable tree of the current view's pages and containers that lead to offline editor
 * buttons, holding only branches that end in at least one button. Assigning CurrentView rebuilds
 * the roots from scratch by walking each page with GetOfflineEditorButtonNodes, then subscribes to
 * the view's SubGraphChanged event. Each later change arrives as a single graph node and is turned
 * into a path of graph nodes that starts at the view. Added buttons are inserted along that path,
 * creating any missing ancestors; removed nodes are taken out, and ancestors are pruned once they
 * have no children left. Dispose only detaches the event handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class OfflineSettingsEditorTree : ObservableCollection<OfflineSettingsEditorTreeNode>, IDisposable
    {
        /// <summary>
        /// View whose SubGraphChanged event this tree is subscribed to; null after Dispose.
        /// </summary>
        private BaseView _currentView;

        /// <summary>
        /// The property setter does the initial build, so the tree is already populated and
        /// listening when construction returns.
        /// </summary>
        public OfflineSettingsEditorTree(BaseView currentView)
        {
            CurrentView = currentView;
        }

        public void Dispose()
        {
            // The null check makes a second Dispose call do nothing.
            if (_currentView != null)
            {
                _currentView.SubGraphChanged -= ViewDescendantChanged;
                _currentView = null;
            }
        }

        public BaseView CurrentView
        {
            get { return _currentView; }
            set
            {
                // Switching views first clears the old roots and detaches from the old view, so
                // its later changes no longer reach this tree; on the first assignment there is
                // nothing to clear.
                if (_currentView != null)
                {
                    Clear();
                    _currentView.SubGraphChanged -= ViewDescendantChanged;
                }

                _currentView = value;
                // value must not be null, since its PageContainers is read immediately. Containers
                // that are not Page instances are skipped.
                foreach (var page in _currentView.PageContainers.OfType<Page>())
                {
                    var pageNode = new OfflineSettingsEditorTreeNode(()=>page.Name.ToString(), page, "PageTreeXAML");
                    var offlineEditorButtonNodes = GetOfflineEditorButtonNodes(page);

                    // A page becomes a root only when it yields at least one button node; its
                    // children are attached before the page node enters the observable collection.
                    if (offlineEditorButtonNodes.Count > 0)
                    {
                        foreach (var offlineEditorButtonNode in offlineEditorButtonNodes)
                        {
                            AddNode(offlineEditorButtonNode, pageNode);
                        }
                        AddNode(pageNode, null);
                    }
                }

                _currentView.SubGraphChanged += ViewDescendantChanged;
            }
        }

        /// <summary>
        /// Builds, but does not attach, the nodes for the direct children of parentNode that are or
        /// contain offline editor buttons, recursing into panels and containers; the caller
        /// attaches the returned list. Children of other types are skipped, as are containers with
        /// no buttons below them.
        /// </summary>
        private List<OfflineSettingsEditorTreeNode> GetOfflineEditorButtonNodes(IToolGraphNode parentNode)
        {
            var nodes = new List<OfflineSettingsEditorTreeNode>();

            foreach (var descendant in parentNode.Children)
            {
                // Switchable panel views are tested first, so they get the two-level panels/panel
                // layout instead of the generic container branch.
                if (descendant is SwitchablePanelViewDescriptor switchablePanelViewDesc)
                {
                    var panelNodesWithButtons = new List<OfflineSettingsEditorTreeNode>();

                    foreach (var switchablePanel in switchablePanelViewDesc.Panels)
                    {
                        var switchablePanelNode = new OfflineSettingsEditorTreeNode(() => switchablePanel.DisplayName, switchablePanel, "PanelTreeXAML");
                        var offlineEditorButtonNodes = GetOfflineEditorButtonNodes(switchablePanel);

                        // A panel node is kept only if its subtree produced buttons; a view whose
                        // panels all lack buttons yields no node at all.
                        if (offlineEditorButtonNodes.Count > 0)
                        {
                            panelNodesWithButtons.Add(switchablePanelNode);
                            foreach (var offlineEditorButtonNode in offlineEditorButtonNodes)
                            {
                                AddNode(offlineEditorButtonNode, switchablePanelNode);
                            }
                        }
                    }

                    if (panelNodesWithButtons.Count > 0)
                    {
                        var switchablePanelNode =
                            new OfflineSettingsEditorTreeNode(() => switchablePanelViewDesc.DisplayName, switchablePanelViewDesc, "PanelsTreeXAML");

                        foreach (var panelNodeWithButton in panelNodesWithButtons)
                        {
                            AddNode(panelNodeWithButton, switchablePanelNode);
                        }

                        nodes.Add(switchablePanelNode);
                    }
                }
                else if (descendant is IContainerControlDescriptor)
                {
                    var offlineEditorButtonNodes = GetOfflineEditorButtonNodes(descendant);

                    if (offlineEditorButtonNodes.Count > 0)
                    {
                        var containerDescriptor = (IContainerControlDescriptor)descendant;
                        // Generic containers get a null image resource key.
                        var nodeDescriptor = new OfflineSettingsEditorTreeNode(()=>containerDescriptor.DisplayName, descendant, null);
                        foreach (var offlineEditorButtonNode in offlineEditorButtonNodes)
                        {
                            AddNode(offlineEditorButtonNode, nodeDescriptor);
                        }
                        nodes.Add(nodeDescriptor);
                    }
                }
                else if (descendant is OfflineEditorButtonDescriptor)
                {
                    var offlineEditorButtonDesc = descendant as OfflineEditorButtonDescriptor;
                    nodes.Add(new OfflineEditorButtonTreeNode(offlineEditorButtonDesc));
                }
            }

            return nodes;
        }

        /// <summary>
        /// A null parent makes the node a root of this collection; otherwise it goes into the
        /// parent's ChildNodes.
        /// </summary>
        private void AddNode(OfflineSettingsEditorTreeNode newNode, OfflineSettingsEditorTreeNode parent)
        {
            if (parent == null)
            {
                Add(newNode);
                return;
            }
            
            parent.ChildNodes.Add(newNode);
        }

        /// <summary>
        /// The view reports the node that changed; the tree works on the path from the view down to
        /// it: for an added node the path through its parents, for a removed one (no longer in the
        /// view) the path of its tree node.
        /// </summary>
        private void ViewDescendantChanged(IToolGraphNode node, NodeChangeType changeType)
        {
            var nodeHierarchy = changeType == NodeChangeType.Removed ? GetTreeHierarchy(node) : GetGraphHierarchy(node);
            // A null path means the node could not be placed under the current view, and the
            // change is ignored.
            if (nodeHierarchy != null)
            {
                ViewDescendantChanged(nodeHierarchy, changeType);
            }
        }

        /// <summary>
        /// Climbs from the node through the first entry of Parents, inserting each node at the
        /// front so the array runs from the view down to the node. For a button B in container C on
        /// page P it yields [view, P, C, B]. If the chain ends without reaching the current view,
        /// the result is null.
        /// </summary>
        private IToolGraphNode[] GetGraphHierarchy(IToolGraphNode node)
        {
            var hierarchy = new List<IToolGraphNode>();
            for (var current = node; current != null; current = current.Parents.FirstOrDefault())
            {
                hierarchy.Insert(0, current);
                if (current == _currentView)
                {
                    return hierarchy.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the existing tree depth first, root by root, for the first tree node whose
        /// GraphNode is the given node. The path is seeded with the current view so that index 0 is
        /// the view, the same layout GetGraphHierarchy produces.
        /// </summary>
        private IToolGraphNode[] GetTreeHierarchy(IToolGraphNode node)
        {
            foreach (var treeNode in this)
            {
                var path = new List<IToolGraphNode> { _currentView };
                if (FindTreePath(treeNode, node, path))
                {
                    return path.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// Backtracking search: the node's graph node is appended and kept if it or some descendant
        /// matches, otherwise it is removed again. Any stops at the first matching child, so the
        /// path holds only that branch.
        /// </summary>
        private static bool FindTreePath(OfflineSettingsEditorTreeNode treeNode, IToolGraphNode node, List<IToolGraphNode> path)
        {
            path.Add(treeNode.GraphNode);
            if (treeNode.GraphNode == node || treeNode.ChildNodes.Any(child => FindTreePath(child, node, path)))
            {
                return true;
            }
            path.RemoveAt(path.Count - 1);
            return false;
        }

        private void ViewDescendantChanged(IToolGraphNode[] nodeHierarchy, NodeChangeType changeType)
        {
            // Change types other than Added and Removed fall through with no effect.
            switch (changeType)
            {
                case NodeChangeType.Added:
                    // Only an added offline editor button is inserted; adding a node of any other
                    // type changes nothing here.
                    if (!(nodeHierarchy[nodeHierarchy.Length - 1] is OfflineEditorButtonDescriptor))
                    {
                        return;
                    }
                    AddChild(nodeHierarchy);
                    return;
                case NodeChangeType.Removed:
                    RemoveChild(nodeHierarchy);
                    return;
            }
        }

        private void AddChild(IToolGraphNode[] nodeHierarchy)
        {
            OfflineSettingsEditorTreeNode lastParent = null;
            // Index 0 is the view itself, which has no tree node, so the walk starts at 1, and a
            // null parent stands for the root collection. For [view, P, C, B] it finds or creates
            // P at the root, then C under P, then B under C.
            for (int i = 1; i < nodeHierarchy.Length; i++)
            {
                lastParent = FindOrAdd(lastParent, nodeHierarchy[i]);
            }
        }

        private OfflineSettingsEditorTreeNode FindOrAdd(OfflineSettingsEditorTreeNode parentNode, IToolGraphNode graphNode)
        {
            // Existing nodes are matched by reference on GraphNode: among the roots when there is
            // no parent, and among the parent's children otherwise.
            var newNode = parentNode == null ? this.FirstOrDefault(treeNode => treeNode.GraphNode == graphNode)
                : parentNode.ChildNodes.FirstOrDefault(treeNode => treeNode.GraphNode == graphNode);

            if (newNode == null)
            {
                // New nodes get the same names and image keys as in the initial build, with the
                // types tested in the same order.
                if (graphNode is Page page)
                {
                    newNode = new OfflineSettingsEditorTreeNode(()=>page.Name.ToString(), page, "PageTreeXAML");
                }
                else if (graphNode is SwitchablePanelViewDescriptor switchablePanelViewDesc)
                {
                    newNode = new OfflineSettingsEditorTreeNode(()=>switchablePanelViewDesc.DisplayName, switchablePanelViewDesc, "PanelsTreeXAML");
                }
                else if (graphNode is SwitchablePanel switchablePanel)
                {
                    newNode = new OfflineSettingsEditorTreeNode(()=>switchablePanel.DisplayName, switchablePanel, "PanelTreeXAML");
                }
                else if (graphNode is IContainerControlDescriptor)
                {
                    var containerDescriptor = (IContainerControlDescriptor)graphNode;
                    newNode = new OfflineSettingsEditorTreeNode(()=>containerDescriptor.DisplayName, graphNode, null);
                } 
                else if (graphNode is OfflineEditorButtonDescriptor)
                {
                    newNode = new OfflineEditorButtonTreeNode(graphNode as OfflineEditorButtonDescriptor);
                }

                AddNode(newNode, parentNode);
            }
            return newNode;
        }

        /// <summary>
        /// Descends from the root matching nodeHierarchy[1] to the node for the last element; if
        /// any level has no matching tree node, nothing is removed.
        /// </summary>
        private void RemoveChild(IToolGraphNode[] nodeHierarchy)
        {
            var ancestors = new Stack<OfflineSettingsEditorTreeNode>();
            var currentAncestor = this.FirstOrDefault(treeNode => treeNode.GraphNode == nodeHierarchy[1]);
            if (currentAncestor == null)
            {
                return;
            }
            ancestors.Push(currentAncestor);

            for (int i = 2; i < nodeHierarchy.Length; i++)
            {
                currentAncestor = currentAncestor.ChildNodes.FirstOrDefault(treeNode => treeNode.GraphNode == nodeHierarchy[i]);
                if (currentAncestor == null)
                {
                    return;
                }
                ancestors.Push(currentAncestor);
            }

            // The stack holds the path with the target on top. The target is removed from its
            // parent, and each ancestor left with no children is removed in turn. For [view, P, C,
            // B] where C holds only B and P holds only C, B, then C, then P are removed; if C held
            // another button, removal stops after B.
            var removed = ancestors.Pop();
            while (ancestors.Count > 0)
            {
                currentAncestor = ancestors.Pop();
                currentAncestor.ChildNodes.Remove(removed);
                if (currentAncestor.ChildNodes.Count > 0)
                {
                    return;
                }
                removed = currentAncestor;
            }
            // Reached only when every ancestor became empty, or when the target is itself a root,
            // so the topmost node leaves the root collection.
            Remove(removed);
        }
    }
}
