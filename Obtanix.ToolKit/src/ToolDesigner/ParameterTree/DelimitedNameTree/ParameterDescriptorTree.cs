using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree
{
    /// <summary>
    /// The parameters of a device (their descriptors) by their dotted names, to pick from and
    /// search: enumerating it gives the nodes of the top name spaces and parameters (the root is
    /// not shown), and a change of them is reported as a collection change. Nodes are selected in
    /// the tree's view; a search shows only the parameters whose names match it and the name
    /// spaces that hold them.
    /// </summary>
    public class ParameterDescriptorTree : DelimitedNameTree, INotifyCollectionChanged
    {
        private readonly Func<IParameterDescriptor, IParameterTreeNodeFactory> _createLeafFactory;
        private TreeNode _selectedItem;

        public ParameterDescriptorTree() : this(Enumerable.Empty<IParameterDescriptor>())
        {
        }

        public ParameterDescriptorTree(IEnumerable<IParameterDescriptor> parameterDescriptors)
            : this(parameterDescriptors, new FolderTreeNodeFactory(), descriptor => new ParameterDescriptorTreeNodeFactory(descriptor))
        {
        }

        /// <param name="folderFactory">Makes the name-space nodes.</param>
        /// <param name="createLeafFactory">Gives the factory of the node of a parameter.</param>
        public ParameterDescriptorTree(IEnumerable<IParameterDescriptor> parameterDescriptors, IParameterTreeNodeFactory folderFactory,
            Func<IParameterDescriptor, IParameterTreeNodeFactory> createLeafFactory)
            : base(folderFactory, string.Empty)
        {
            _createLeafFactory = createLeafFactory;
            RootNode.Nodes.CollectionChanged += (sender, e) => CollectionChanged?.Invoke(this, e);
            TreeNodePropertyChanged += NodePropertyChanged;
            AddParameters(parameterDescriptors);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raised when a node is selected or deselected.
        /// </summary>
        public event Action SelectedItemChanged;

        /// <summary>
        /// The node selected last (while it stays selected), else the first selected one.
        /// </summary>
        public TreeNode SelectedItem => _selectedItem;

        public override IEnumerator<TreeNode> GetEnumerator()
        {
            return RootNode.Nodes.ToList().GetEnumerator();
        }

        /// <summary>
        /// Adds the parameters that the tree does not hold yet.
        /// </summary>
        public void AddParameters(IEnumerable<IParameterDescriptor> parameterDescriptors)
        {
            foreach (var descriptor in parameterDescriptors)
            {
                if (Find(descriptor.Name) == null)
                {
                    AddNode(descriptor.Name, _createLeafFactory(descriptor));
                }
            }
        }

        public void RemoveParameters(IEnumerable<IParameterDescriptor> parameterDescriptors)
        {
            foreach (var descriptor in parameterDescriptors)
            {
                RemoveNode(descriptor.Name);
            }
        }

        /// <summary>
        /// Selects the node of the parameter alone, with its name spaces expanded.
        /// </summary>
        public void SetSelectedItem(IParameterDescriptor parameterDescriptor)
        {
            foreach (var node in SelectedItems)
            {
                node.IsSelected = false;
            }

            var found = parameterDescriptor == null ? null : Find(parameterDescriptor.Name);
            if (found == null)
            {
                return;
            }

            for (var parent = found.Parent; parent != null; parent = parent.Parent)
            {
                parent.IsExpanded = true;
            }
            found.IsSelected = true;
        }

        /// <summary>
        /// Shows only the parameters whose name has parts, one after another, that contain the
        /// criteria in their order (ignoring case; e.g. "mot", "sp" matches Pump.Motor.Speed), and
        /// the name spaces that hold them, expanded.
        /// </summary>
        public void FilterUsingCriteria(string[] criteria)
        {
            foreach (var node in RootNode.Nodes)
            {
                Filter(node, criteria);
            }
        }

        /// <summary>
        /// Shows every node again.
        /// </summary>
        public void RemoveFilter()
        {
            foreach (var node in AllNodes)
            {
                node.MatchesCriteria = true;
            }
        }

        public bool CanExpandAll()
        {
            return RootNode.Nodes.Any(node => node.ChildCount > 0);
        }

        public void ExpandAll()
        {
            foreach (var node in RootNode.Nodes)
            {
                node.ExpandAll();
            }
        }

        public void CollapseAll()
        {
            foreach (var node in RootNode.Nodes)
            {
                node.CollapseAll();
            }
        }

        private TreeNode Find(ParameterName name)
        {
            var node = RootNode;
            foreach (var subName in name.AsArray)
            {
                node = node.Nodes.FirstOrDefault(child => child.Name == subName);
                if (node == null)
                {
                    return null;
                }
            }
            return node == RootNode ? null : node;
        }

        private static bool Filter(TreeNode node, string[] criteria)
        {
            bool matches;
            if (node.ChildCount == 0)
            {
                matches = Matches(PathOf(node), criteria);
            }
            else
            {
                matches = false;
                foreach (var child in node.Nodes)
                {
                    matches |= Filter(child, criteria);
                }
                node.IsExpanded = matches;
            }

            node.MatchesCriteria = matches;
            return matches;
        }

        private static bool Matches(IList<string> nameParts, string[] criteria)
        {
            for (int start = 0; start + criteria.Length <= nameParts.Count; start++)
            {
                bool all = true;
                for (int i = 0; i < criteria.Length && all; i++)
                {
                    all = nameParts[start + i].IndexOf(criteria[i], StringComparison.OrdinalIgnoreCase) >= 0;
                }
                if (all)
                {
                    return true;
                }
            }
            return false;
        }

        private static IList<string> PathOf(TreeNode node)
        {
            var names = new List<string>();
            for (; node?.Parent != null; node = node.Parent)
            {
                names.Insert(0, node.Name);
            }
            return names;
        }

        private void NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(TreeNode.IsSelected))
            {
                return;
            }

            var node = (TreeNode)sender;
            if (node.IsSelected)
            {
                _selectedItem = node;
            }
            else if (node == _selectedItem)
            {
                _selectedItem = SelectedItems.FirstOrDefault();
            }
            SelectedItemChanged?.Invoke();
        }
    }
}
