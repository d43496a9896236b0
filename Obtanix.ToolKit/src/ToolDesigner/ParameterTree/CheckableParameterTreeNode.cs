using Obtanix.DataAccess;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// The node of one setting in a tree where settings are picked by ticking them.
    /// </summary>
    public class CheckableParameterTreeNode : TreeNode, ICheckableTreeNode
    {
        private bool _isChecked;

        public CheckableParameterTreeNode(string name, TreeNode parent, IParameter parameter) : base(name, parent)
        {
            Parameter = parameter;
        }

        public IParameter Parameter { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                SignalPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
