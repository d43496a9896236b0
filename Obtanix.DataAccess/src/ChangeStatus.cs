/*
 * Tracks whether any watched parameter has changed since the last Reset. Each parameter gets one
 * listener that calls ItemChanged, which raises StatusChanged on the first change only. Reset
 * clears every watched parameter's changes and raises StatusChanged again only if a change had
 * been recorded.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    public partial class ChangeStatus : IChangeStatus
    {
        /// <summary>
        /// One listener per parameter, kept so the same delegate can be unsubscribed later;
        /// watching a parameter twice is ignored.
        /// </summary>
        private readonly Dictionary<IParameter, Action> _listeners = new Dictionary<IParameter, Action>();
        private bool _hasChanges;

        public event ChangeStatusEventHandler StatusChanged;

        public bool HasChanges => _hasChanges;

        public void ListenForChanges(IParameter parameter)
        {
            if (parameter == null || _listeners.ContainsKey(parameter))
            {
                return;
            }
            Action listener = () => ItemChanged(parameter);
            _listeners.Add(parameter, listener);
            parameter.Changed += listener;
        }

        public void StopListeningForChanges(IParameter parameter)
        {
            Action listener;
            if (parameter != null && _listeners.TryGetValue(parameter, out listener))
            {
                parameter.Changed -= listener;
                _listeners.Remove(parameter);
            }
        }

        public void ItemChanged(object item)
        {
            // Only the first change after a Reset raises StatusChanged; later changes find the
            // flag set and stay silent.
            if (_hasChanges)
            {
                return;
            }
            _hasChanges = true;
            StatusChanged?.Invoke(item);
        }

        public void Reset()
        {
            foreach (var parameter in _listeners.Keys)
            {
                parameter.ClearChanges();
            }
            if (!_hasChanges)
            {
                return;
            }
            _hasChanges = false;
            StatusChanged?.Invoke(this);
        }
    }
}
