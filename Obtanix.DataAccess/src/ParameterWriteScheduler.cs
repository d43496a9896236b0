using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Lets one writer at a time write to a document's parameters. A writer (a parameter, a
    /// settings load, a device function) is started with a write lock object and holds it until
    /// WriteFinished; writes made with the lock currently held (a function writing its input
    /// parameters) start at once, all others wait their turn in order.
    /// </summary>
    public partial class ParameterWriteScheduler
    {
        private readonly Queue<KeyValuePair<object, Action<object>>> _waiting = new Queue<KeyValuePair<object, Action<object>>>();
        private object _currentOwner;
        private object _currentLock;

        public bool IsWriting => _currentOwner != null;

        public void ScheduleWrite(object owner, Action<object> startWrite, object writeLock)
        {
            if (writeLock != null && ReferenceEquals(writeLock, _currentLock))
            {
                startWrite(writeLock);
                return;
            }
            if (_currentOwner != null)
            {
                _waiting.Enqueue(new KeyValuePair<object, Action<object>>(owner, startWrite));
                return;
            }
            Start(owner, startWrite);
        }

        /// <summary>Releases the lock of the owner (or drops its waiting write) and starts the next writer.</summary>
        public void WriteFinished(object owner)
        {
            if (!ReferenceEquals(owner, _currentOwner))
            {
                RemoveWaiting(owner);
                return;
            }
            _currentOwner = null;
            _currentLock = null;
            while (_currentOwner == null && _waiting.Count > 0)
            {
                var next = _waiting.Dequeue();
                Start(next.Key, next.Value);
            }
        }

        private void Start(object owner, Action<object> startWrite)
        {
            _currentOwner = owner;
            _currentLock = new object();
            try
            {
                startWrite(_currentLock);
            }
            catch
            {
                WriteFinished(owner);
                throw;
            }
        }

        private void RemoveWaiting(object owner)
        {
            int count = _waiting.Count;
            for (int i = 0; i < count; i++)
            {
                var entry = _waiting.Dequeue();
                if (!ReferenceEquals(entry.Key, owner))
                {
                    _waiting.Enqueue(entry);
                }
            }
        }
    }
}
