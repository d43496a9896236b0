using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Reads its parameters one request each. A protocol that can read several values in one
    /// request derives from it and keeps those parameters itself (see Parameters, UpdatesPending).
    /// </summary>
    public partial class UpdateGroup : IUpdateGroup
    {
        private readonly List<UpdateNotificationRegistry> _registries = new List<UpdateNotificationRegistry>();
        private readonly Action<IUpdateGroup> _updated;
        private bool _isUpdating;

        public UpdateGroup(int priority, Action<IUpdateGroup> updated)
        {
            Priority = priority;
            _updated = updated;
        }

        public int Priority { get; }

        public bool IsUpdating => _isUpdating;

        public virtual List<IUpdateValue> Parameters => _registries.Select(registry => registry.Parameter).ToList();

        public virtual bool IsEmpty => _registries.Count == 0;

        public virtual void Add(IUpdateValue parameter, object user)
        {
            AddIndividual(parameter, user);
        }

        /// <summary>Adds the parameter to those read one request each (a derived group's fall-back).</summary>
        protected void AddIndividual(IUpdateValue parameter, object user)
        {
            var registry = _registries.FirstOrDefault(r => ReferenceEquals(r.Parameter, parameter));
            if (registry == null)
            {
                registry = new UpdateNotificationRegistry(parameter, UpdateFinished);
                _registries.Add(registry);
            }
            registry.AddUser(user);
        }

        public virtual void Remove(IUpdateValue parameter, object user)
        {
            RemoveFromUpdateNotificationRegistries(parameter, user);
        }

        public virtual void Clear()
        {
            foreach (var registry in _registries)
            {
                registry.Dispose();
            }
            _registries.Clear();
            _isUpdating = false;
        }

        /// <summary>Starts one read of every parameter; the updated callback follows when all have ended.</summary>
        public virtual void UpdateParameters()
        {
            _isUpdating = true;
            foreach (var registry in _registries.ToArray())
            {
                if (!registry.IsUpdating)
                {
                    registry.Update(Priority);
                }
            }
            TrySignalUpdateComplete();
        }

        public virtual void AbortUpdate()
        {
            foreach (var registry in _registries)
            {
                registry.CancelUpdate();
            }
            _isUpdating = false;
        }

        protected virtual bool UpdatesPending => _registries.Any(registry => registry.IsUpdating);

        /// <summary>Removes the user; the parameter leaves the group with its last user.</summary>
        protected void RemoveFromUpdateNotificationRegistries(IUpdateValue parameter, object user)
        {
            var registry = _registries.FirstOrDefault(r => ReferenceEquals(r.Parameter, parameter));
            if (registry == null)
            {
                return;
            }
            registry.RemoveUser(user);
            if (!registry.IsBeingUsed)
            {
                _registries.Remove(registry);
                registry.Dispose();
                TrySignalUpdateComplete();
            }
        }

        /// <summary>Takes over registries (e.g. from a derived group that stops batching) and reads them now.</summary>
        protected void AddAndUpdateIndividually(IEnumerable<UpdateNotificationRegistry> registries)
        {
            var added = registries.ToList();
            _registries.AddRange(added);
            foreach (var registry in added)
            {
                registry.Update(Priority);
            }
            TrySignalUpdateComplete();
        }

        /// <summary>The end of one parameter's read.</summary>
        protected void UpdateFinished(UpdateNotificationRegistry registry)
        {
            TrySignalUpdateComplete();
        }

        /// <summary>Raises the updated callback once no read of this round is pending.</summary>
        protected void TrySignalUpdateComplete()
        {
            if (!_isUpdating || UpdatesPending)
            {
                return;
            }
            _isUpdating = false;
            _updated?.Invoke(this);
        }
    }
}
