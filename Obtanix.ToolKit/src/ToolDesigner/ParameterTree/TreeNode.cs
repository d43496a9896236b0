using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// A node of the trees the designer and the settings editor show (parameters by their dotted
    /// names, folders for the name parts): its name, its parent, its child nodes, and whether it is
    /// expanded or selected. Whoever builds the tree adds a node to its parent's Nodes.
    /// </summary>
    public partial class TreeNode : INotifyPropertyChanged
    {
        private bool _isExpanded;
        private bool _isSelected;

        public TreeNode(string name, TreeNode parent)
        {
            Name = name;
            Parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        public TreeNode Parent { get; }

        public ObservableCollection<TreeNode> Nodes { get; } = new ObservableCollection<TreeNode>();

        public int ChildCount => Nodes.Count;

        public virtual string ImageResourceKey => null;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                SignalPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SignalPropertyChanged(nameof(IsSelected));
            }
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
