/*
 * Undoes a child node's removal by inserting it back under its parent at its recorded index, and
 * redoes it by removing the child by reference. The index is used only on Undo.
 */
using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    [ExcludeFromCodeCoverage]
    public class RemoveOperation : IChangeOperation
    {
        private readonly IToolGraphNode _parentNode;
        private readonly IToolGraphNode _nodeRemoved;
        private readonly int _index;
        private readonly string _message = "Remove component";

        public RemoveOperation(IToolGraphNode parentNode, IToolGraphNode nodeRemoved, int index)
        {
            _parentNode = parentNode;
            _nodeRemoved = nodeRemoved;
            _index = index;
        }

        public RemoveOperation(string message, IToolGraphNode parentNode, IToolGraphNode nodeRemoved, int index)
            : this(parentNode, nodeRemoved, index)
        {
            _message = message;
        }

        public void Undo()
        {
            // The child goes back to the same position only if the parent's earlier children are
            // still the same ones.
            _parentNode.InsertChild(_nodeRemoved, _index);
        }

        public void Redo()
        {
            _parentNode.RemoveChild(_nodeRemoved);
        }

        public override string ToString()
        {
            return _message;
        }
    }
}
