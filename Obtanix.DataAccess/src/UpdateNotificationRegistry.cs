using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// One parameter of an update group with the users that asked for it. Update reads the
    /// parameter once; its end is reported to the group through the finished callback.
    /// </summary>
    public partial class UpdateNotificationRegistry : IDisposable
    {
        private readonly List<object> _users = new List<object>();
        private Action<UpdateNotificationRegistry> _updateFinished;
        private bool _isUpdating;

        public UpdateNotificationRegistry(IUpdateValue parameter, Action<UpdateNotificationRegistry> updateFinished)
        {
            Parameter = parameter;
            _updateFinished = updateFinished;
            Parameter.SubscribeValueUpdatedNoImmediateCallback(ValueUpdated);
        }

        public UpdateNotificationRegistry(IUpdateValue parameter, object user, Action<UpdateNotificationRegistry> updateFinished)
            : this(parameter, updateFinished)
        {
            AddUser(user);
        }

        public IUpdateValue Parameter { get; }

        public IList<object> Users => _users.AsReadOnly();

        public bool IsBeingUsed => _users.Count > 0;

        public bool IsUpdating => _isUpdating;

        public void AddUser(object user)
        {
            if (!_users.Contains(user))
            {
                _users.Add(user);
            }
        }

        /// <summary>False when the user was not registered.</summary>
        public bool RemoveUser(object user)
        {
            return _users.Remove(user);
        }

        public void Update(int priority)
        {
            _isUpdating = true;
            Parameter.UpdateValue(priority);
        }

        /// <summary>Forgets the pending read without waiting for it.</summary>
        public void CancelUpdate()
        {
            _isUpdating = false;
        }

        public void Dispose()
        {
            Parameter.ValueUpdated -= ValueUpdated;
            _updateFinished = null;
            if (_isUpdating)
            {
                _isUpdating = false;
                Parameter.AbortReadRequest();
            }
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            if (!_isUpdating)
            {
                return;
            }
            _isUpdating = false;
            _updateFinished?.Invoke(this);
        }
    }
}
