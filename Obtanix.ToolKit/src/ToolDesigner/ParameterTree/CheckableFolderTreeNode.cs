namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// A name space of a tree in which settings are picked: ticking it ticks (or clears) every
    /// node below it.
    /// </summary>
    public class CheckableFolderTreeNode : FolderTreeNode, ICheckableTreeNode
    {
        private bool _isChecked;

        public CheckableFolderTreeNode(string name, TreeNode parent) : base(name, parent)
        {
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                foreach (var node in Nodes)
                {
                    if (node is ICheckableTreeNode checkable)
                    {
                        checkable.IsChecked = value;
                    }
                }
                SignalPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
