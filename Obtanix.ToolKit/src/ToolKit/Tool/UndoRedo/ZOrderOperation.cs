/*
 * Undoes and redoes a change in a child's z-order by moving it within its parent between the old
 * and the new index. The label is chosen from the direction and size of the move.
 */
using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    [ExcludeFromCodeCoverage]
    public class ZOrderOperation : IChangeOperation
    {
        private readonly IToolGraphNode _parentNode;
        private readonly IToolGraphNode _node;
        private readonly int _oldIndex;
        private readonly int _newIndex;

        public ZOrderOperation(IToolGraphNode parentNode, IToolGraphNode node, int oldIndex, int newIndex)
        {
            _parentNode = parentNode;
            _node = node;
            _oldIndex = oldIndex;
            _newIndex = newIndex;
        }

        public void Undo()
        {
            _parentNode.MoveChild(_node, _oldIndex);
        }

        public void Redo()
        {
            _parentNode.MoveChild(_node, _newIndex);
        }

        public override string ToString()
        {
            string message = "Send to Back";
            // A move from 2 to 3 reads "Send Backwards", and 2 to 5 keeps "Send to Back".
            if (_oldIndex < _newIndex && _newIndex-_oldIndex == 1)
            {
                message = "Send Backwards";
            }
            else if (_newIndex <= _oldIndex)
            {
                // A move from 3 to 2 reads "Bring Forward", and 5 to 1 reads "Bring to Front";
                // equal indexes also give "Bring to Front".
                message = (_oldIndex - _newIndex == 1) ? "Bring Forward" : "Bring to Front";
            }

            return message;
        }
    }
}
