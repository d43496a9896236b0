namespace Obtanix.ToolDesigner.ParameterTree
{
    public partial class TreeNode
    {
        /// <summary>
        /// Expands this node and every node below it.
        /// </summary>
        public void ExpandAll()
        {
            IsExpanded = true;
            foreach (var node in Nodes)
            {
                node.ExpandAll();
            }
        }

        /// <summary>
        /// Collapses this node and every node below it.
        /// </summary>
        public void CollapseAll()
        {
            IsExpanded = false;
            foreach (var node in Nodes)
            {
                node.CollapseAll();
            }
        }
    }
}
