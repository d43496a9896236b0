/*
 * Undoes and redoes the addition of one value mapping: Undo removes the mapping object, and Redo
 * inserts it again at the index it was added at. The collection is fetched through the getter
 * delegate on every call, so the operation acts on whatever collection the getter returns at that
 * moment.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    [ExcludeFromCodeCoverage]
    public class AddValueMappingOperation<TKey, TValue> : IChangeOperation
    {
        private readonly Func<ValueMappingCollection<TKey, TValue>> _getValueMappings;
        private readonly ValueMapping<TKey, TValue> _addedMapping;
        private readonly int _index;
        private readonly string _message = "Add value mapping";

        public AddValueMappingOperation(Func<ValueMappingCollection<TKey, TValue>> getValueMappings, ValueMapping<TKey, TValue> addedMapping, int index)
        {
            _getValueMappings = getValueMappings;
            _addedMapping = addedMapping;
            _index = index;
        }

        public AddValueMappingOperation(string message, Func<ValueMappingCollection<TKey, TValue>> getValueMappings, ValueMapping<TKey, TValue> addedMapping, int index)
            : this(getValueMappings, addedMapping, index)
        {
            _message = message;
        }

        public void Undo()
        {
            // Removal is by the mapping object itself, so the index is not needed here.
            _getValueMappings().Remove(_addedMapping);
        }

        public void Redo()
        {
            // Insert uses the index from when the mapping was added, which puts it back in the
            // same position only if the collection has the same earlier entries.
            _getValueMappings().Insert(_index, _addedMapping);
        }

        public override string ToString()
        {
            return _message;
        }
    }
}
