/*
 * Undoes a value mapping's removal by inserting it back at its recorded index, and redoes it by
 * removing that mapping object again. The collection is fetched through the getter on each call,
 * so the current instance is used.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    [ExcludeFromCodeCoverage]
    public class RemoveValueMappingOperation<TKey, TValue> : IChangeOperation
    {
        private readonly Func<ValueMappingCollection<TKey, TValue>> _getValueMappings;
        private readonly ValueMapping<TKey, TValue> _removedMapping;
        private readonly int _index;
        private readonly string _message = "Remove value mapping";

        public RemoveValueMappingOperation(Func<ValueMappingCollection<TKey, TValue>> getValueMappings, ValueMapping<TKey, TValue> removedMapping, int index)
        {
            _getValueMappings = getValueMappings;
            _removedMapping = removedMapping;
            _index = index;
        }

        public RemoveValueMappingOperation(string message, Func<ValueMappingCollection<TKey, TValue>> getValueMappings, ValueMapping<TKey, TValue> removedMapping, int index)
            : this(getValueMappings, removedMapping, index)
        {
            _message = message;
        }

        public void Undo()
        {
            // The mapping goes back to its old position only while the collection has the same
            // earlier entries.
            _getValueMappings().Insert(_index, _removedMapping);
        }

        public void Redo()
        {
            _getValueMappings().Remove(_removedMapping);
        }

        public override string ToString()
        {
            return _message;
        }
    }
}
