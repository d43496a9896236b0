using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// What a drag out of a tree works on: the nodes selected in the whole tree, and whether a
    /// node passes the filter the tree is searched with.
    /// </summary>
    public partial class TreeNode
    {
        private bool _matchesCriteria = true;

        /// <summary>
        /// Whether the node passes the filter the tree is shown with; a tree that is not filtered
        /// leaves every node matching.
        /// </summary>
        public bool MatchesCriteria
        {
            get { return _matchesCriteria; }
            set
            {
                _matchesCriteria = value;
                SignalPropertyChanged(nameof(MatchesCriteria));
            }
        }

        /// <summary>
        /// The selected nodes of the tree this node stands in (from its topmost parent down), in
        /// the order of the tree.
        /// </summary>
        public IEnumerable<TreeNode> SelectedNodes
        {
            get
            {
                var root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                return SelfAndDescendants(root).Where(node => node.IsSelected).ToList();
            }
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
