using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// The parameter value logs of a data log, in order. The logs are children of the container
    /// node (the data log), so they reach the services above it; adding or removing a log adds or
    /// removes the child.
    /// </summary>
    [Serializable]
    public class ParameterValueLogCollection : ICollection<ParameterValueLog>
    {
        private readonly List<ParameterValueLog> _logs = new List<ParameterValueLog>();

        public ParameterValueLogCollection(Node containerNode)
        {
            ContainerNode = containerNode;
        }

        public Node ContainerNode { get; }

        public int Count => _logs.Count;

        public bool IsReadOnly => false;

        public ParameterValueLog this[int index] => _logs[index];

        /// <summary>
        /// The log of a parameter, or null when the collection has none for it.
        /// </summary>
        public ParameterValueLog this[ToolParameterName toolParameterName] => _logs.FirstOrDefault(log => Equals(log.ToolParameterName, toolParameterName));

        public void Add(ParameterValueLog item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (_logs.Contains(item))
            {
                return;
            }
            _logs.Add(item);
            if (ContainerNode != null && !ContainerNode.IsParentOf(item))
            {
                ContainerNode.AddChild(item);
            }
        }

        public bool Remove(ParameterValueLog item)
        {
            if (!_logs.Remove(item))
            {
                return false;
            }
            if (ContainerNode != null && ContainerNode.IsParentOf(item))
            {
                ContainerNode.RemoveChild(item);
            }
            return true;
        }

        public void Clear()
        {
            foreach (var log in _logs.ToList())
            {
                Remove(log);
            }
        }

        public bool Contains(ParameterValueLog item) => _logs.Contains(item);

        public void CopyTo(ParameterValueLog[] array, int arrayIndex) => _logs.CopyTo(array, arrayIndex);

        public IEnumerator<ParameterValueLog> GetEnumerator() => _logs.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
