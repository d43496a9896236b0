/*
 * Records that a child node was added under a parent so the change can be undone by removing it
 * and redone by inserting it again. With an explicit index, Redo always inserts there; with -1,
 * Redo reuses the position the child had when Undo last ran.
 */
using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    [ExcludeFromCodeCoverage]
    public class AddOperation : IChangeOperation
    {
        private readonly IToolGraphNode _parentNode;
        private readonly IToolGraphNode _nodeAdded;
        private readonly int _index;
        private readonly string _message = "Add component";

        /// <summary>
        /// Where the child stood when it was undone, for an operation recorded without an index.
        /// </summary>
        private int _undoneIndex;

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

        /// <summary>
        /// The child is put back where it stood when the add was undone.
        /// </summary>
        public AddOperation(IToolGraphNode parentNode, IToolGraphNode nodeAdded)
            : this(parentNode, nodeAdded, -1)
        {
        }

        public AddOperation(string message, IToolGraphNode parentNode, IToolGraphNode nodeAdded)
            : this(message, parentNode, nodeAdded, -1)
        {
        }

        public void Undo()
        {
            // The position is taken before the removal, because after RemoveChild the child is no
            // longer in the parent.
            _undoneIndex = _parentNode.IndexOf(_nodeAdded);
            _parentNode.RemoveChild(_nodeAdded);
        }

        public void Redo()
        {
            // A negative index means no position was given, so the one saved by Undo is used;
            // before any Undo that field is still 0.
            _parentNode.InsertChild(_nodeAdded, _index >= 0 ? _index : _undoneIndex);
        }

        public override string ToString()
        {
            return _message;
        }
    }
}
