using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree
{
    /// <summary>
    /// A tree of parameters by their dotted names: under a root node (named by the caller, e.g.
    /// after the application) each part of a name but the last is a folder, made by the folder
    /// factory, and the last part is the node the caller's factory makes. Enumerating the tree
    /// gives its root node. A property change of any node is reported as TreeNodePropertyChanged.
    /// </summary>
    public class DelimitedNameTree : IEnumerable<TreeNode>
    {
        private readonly IParameterTreeNodeFactory _folderFactory;

        public DelimitedNameTree(IParameterTreeNodeFactory folderFactory, string rootName)
        {
            _folderFactory = folderFactory;
            RootNode = Attach(folderFactory.Build(rootName, null));
        }

        public event PropertyChangedEventHandler TreeNodePropertyChanged;

        public TreeNode RootNode { get; }

        /// <summary>
        /// The root node and every node below it, parents before their children.
        /// </summary>
        public IEnumerable<TreeNode> AllNodes => SelfAndDescendants(RootNode);

        /// <summary>
        /// The selected nodes, in the order of the tree.
        /// </summary>
        public IEnumerable<TreeNode> SelectedItems => AllNodes.Where(node => node.IsSelected).ToList();

        /// <summary>
        /// Adds the node of the name (made by leafFactory) below the folders of its name spaces,
        /// making the folders that are not there yet; null when the factory makes no node.
        /// </summary>
        public TreeNode AddNode(ParameterName name, IParameterTreeNodeFactory leafFactory)
        {
            var subNames = name.AsArray;
            var parent = RootNode;
            for (int i = 0; i < subNames.Length - 1; i++)
            {
                var folder = parent.Nodes.FirstOrDefault(node => node.Name == subNames[i] && !IsLeaf(node));
                if (folder == null)
                {
                    folder = Attach(_folderFactory.Build(subNames[i], parent));
                    parent.Nodes.Add(folder);
                }
                parent = folder;
            }

            var leaf = Attach(leafFactory.Build(subNames[subNames.Length - 1], parent));
            if (leaf != null)
            {
                parent.Nodes.Add(leaf);
                _leaves.Add(leaf);
            }
            return leaf;
        }

        /// <summary>
        /// Removes the node of the name, and the folders it leaves empty; the node removed, or null
        /// when the tree holds none of that name.
        /// </summary>
        public TreeNode RemoveNode(ParameterName name)
        {
            var subNames = name.AsArray;
            var leaf = _leaves.FirstOrDefault(node => node.Name == subNames[subNames.Length - 1] && PathOf(node).SequenceEqual(subNames));
            if (leaf == null)
            {
                return null;
            }

            _leaves.Remove(leaf);
            var node = leaf;
            while (node != RootNode && node.ChildCount == 0)
            {
                node.PropertyChanged -= NodePropertyChanged;
                node.Parent.Nodes.Remove(node);
                node = node.Parent;
            }
            return leaf;
        }

        public virtual IEnumerator<TreeNode> GetEnumerator()
        {
            yield return RootNode;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private readonly List<TreeNode> _leaves = new List<TreeNode>();

        private bool IsLeaf(TreeNode node) => _leaves.Contains(node);

        private IEnumerable<string> PathOf(TreeNode node)
        {
            var names = new List<string>();
            for (; node != null && node != RootNode; node = node.Parent)
            {
                names.Insert(0, node.Name);
            }
            return names;
        }

        private TreeNode Attach(TreeNode node)
        {
            if (node != null)
            {
                node.PropertyChanged += NodePropertyChanged;
            }
            return node;
        }

        private void NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TreeNodePropertyChanged?.Invoke(sender, e);
        }

        private static IEnumerable<TreeNode> SelfAndDescendants(TreeNode node)
        {
            yield return node;
            foreach (var descendant in node.Nodes.SelectMany(SelfAndDescendants))
            {
                yield return descendant;
            }
        }
    }
}
