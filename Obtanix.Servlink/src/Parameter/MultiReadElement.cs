using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// One parameter of an update group that is read in ReadMultipleValues requests, with the users
    /// that asked for it.
    /// </summary>
    internal class MultiReadElement : IDisposable
    {
        private readonly BasicParameter _parameter;
        private readonly List<object> _users = new List<object>();

        public MultiReadElement(BasicParameter parameter, object user)
        {
            _parameter = parameter;
            _users.Add(user);
        }

        public IUpdateValue Parameter => _parameter;

        /// <summary>The parameter's Servlink handle; 0, which no value has, when its SID gives none.</summary>
        public uint Handle => ValueCache?.Handle ?? 0;

        public int ValueByteCount => _parameter.Descriptor.DataTypeDescriptor.ByteCount;

        public bool IsBeingUsed => _users.Count > 0;

        /// <summary>True when this element reads the parameter; the user is added to it then.</summary>
        public bool AddUser(BasicParameter parameter, object user)
        {
            if (!ReferenceEquals(parameter, _parameter))
            {
                return false;
            }
            if (!_users.Contains(user))
            {
                _users.Add(user);
            }
            return true;
        }

        public bool RemoveUser(IUpdateValue parameter, object user)
        {
            return ReferenceEquals(parameter, _parameter) && _users.Remove(user);
        }

        /// <summary>The value read for this element (null when its read failed).</summary>
        public void ReadFinished(bool succeeded, byte[] value)
        {
            ValueCache?.MultiReadFinished(succeeded, value);
        }

        /// <summary>The same parameter and users, for a group that reads them one request each.</summary>
        public UpdateNotificationRegistry ToUpdateNotificationRegistry(Action<UpdateNotificationRegistry> updateFinished)
        {
            var registry = new UpdateNotificationRegistry(_parameter, updateFinished);
            foreach (var user in _users)
            {
                registry.AddUser(user);
            }
            return registry;
        }

        public void Dispose()
        {
            _users.Clear();
        }

        private BasicParameterValueCache ValueCache => _parameter.ValueCache as BasicParameterValueCache;
    }
}
