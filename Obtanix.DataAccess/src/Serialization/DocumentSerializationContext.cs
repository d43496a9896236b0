using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess.Serialization
{
    /// <summary>
    /// Passed as the StreamingContext's additional context while a document is read or written:
    /// the file format version, objects deserialized parts need from one another (stored under
    /// an owner and a key until taken), and DeserializationFinished, raised once the whole
    /// document is read so parts can finish what needs the others.
    /// </summary>
    public partial class DocumentSerializationContext : IDisposable
    {
        private readonly Dictionary<Tuple<object, string>, object> _temporaries = new Dictionary<Tuple<object, string>, object>();

        public DocumentSerializationContext(int version)
        {
            Version = version;
        }

        public event Action<DocumentSerializationContext> DeserializationFinished;

        public int Version { get; }

        /// <summary>Keeps a value under its owner (null for document-wide values) and key, replacing any before.</summary>
        public void StoreTemporary(object value, object owner, string key)
        {
            _temporaries[Tuple.Create(owner, key)] = value;
        }

        /// <summary>The stored value, or default when none is stored.</summary>
        public T GetTemporary<T>(object owner, string key)
        {
            object value;
            return _temporaries.TryGetValue(Tuple.Create(owner, key), out value) && value is T ? (T)value : default(T);
        }

        /// <summary>Takes the stored value out; default when none is stored.</summary>
        public T RemoveTemporary<T>(object owner, string key)
        {
            var value = GetTemporary<T>(owner, key);
            _temporaries.Remove(Tuple.Create(owner, key));
            return value;
        }

        public void SignalDeserializationFinished()
        {
            var finished = DeserializationFinished;
            DeserializationFinished = null;
            finished?.Invoke(this);
        }

        public virtual void Dispose()
        {
            _temporaries.Clear();
            DeserializationFinished = null;
        }
    }
}
