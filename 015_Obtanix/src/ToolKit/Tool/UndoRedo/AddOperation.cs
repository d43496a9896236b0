using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    /// <summary>
    /// Records a child inserted under a parent so the insertion can be reversed and then replayed
    /// at the same position.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AddOperation : IChangeOperation
    {
        private readonly IToolGraphNode _parentNode;
        private readonly IToolGraphNode _nodeAdded;
        private readonly int _index;
        private readonly string _message = "Add component";

        public AddOperation(IToolGraphNode parentNode, IToolGraphNode nodeAdded, int index)
        {
            _parentNode = parentNode;
            _nodeAdded = nodeAdded;
            _index = index;
        }

        public AddOperation(string message, IToolGraphNode parentNode, IToolGraphNode nodeAdded, int index)
            : this(parentNode, nodeAdded, index)
        {
            _message = message;
        }

        public void Undo()
        {
            // Removal is by node identity, so the stored index is only needed when the node is put
            // back.
            _parentNode.RemoveChild(_nodeAdded);
        }

        public void Redo()
        {
            // Reinserts at the original index so the child order matches the state just after the
            // add.
            _parentNode.InsertChild(_nodeAdded, _index);
        }

        public override string ToString()
        {
            return _message;
        }
    }
}
