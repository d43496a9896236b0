/*
 * Groups several change operations so they undo and redo as one step labelled with a single name.
 * Redo replays them in the order they were added, and Undo runs them in reverse so that later
 * changes are rolled back before the earlier ones they depend on.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    [ExcludeFromCodeCoverage]
    public class AggregateOperation : IChangeOperation
    {
        private readonly string _name;
        private List<IChangeOperation> _operations = new List<IChangeOperation>();

        public AggregateOperation(string name)
        {
            _name = name;
        }

        /// <summary>
        /// ChangeHistory reads this to compare the newest edit's property name; Last throws if
        /// nothing has been aggregated yet.
        /// </summary>
        public IChangeOperation LastOperation => _operations.Last();

        public void Aggregate(IChangeOperation operation)
        {
            _operations.Add(operation);
        }

        public void Redo()
        {
            foreach (var operation in _operations)
            {
                operation.Redo();
            }
        }

        public void Undo()
        {
            // ToArray copies the list first, so Reverse walks a snapshot rather than the live
            // list.
            foreach (var operation in _operations.ToArray().Reverse())
            {
                operation.Undo();
            }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
