/*
 * Hands out one shared polling group per polling rate, created on first request and kept in a
 * dictionary until Dispose disposes every group and empties it.
 */
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    /// <summary>One ParameterPollingGroup per priority, polling at the priority's rate in milliseconds.</summary>
    public partial class ParameterPollingGroupProvider : IParameterPollingGroupProvider
    {
        private readonly Dictionary<int, ParameterPollingGroup> _groups = new Dictionary<int, ParameterPollingGroup>();

        public IParameterPollingGroup GetParameterPollingGroup(Priority priority)
        {
            // The enum value is the rate, so names with equal values share a group: Default and
            // Normal both give the 250 ms group.
            int rate = (int)priority;
            ParameterPollingGroup group;
            if (!_groups.TryGetValue(rate, out group))
            {
                group = new ParameterPollingGroup(rate);
                _groups.Add(rate, group);
            }
            return group;
        }

        public void Dispose()
        {
            foreach (var group in _groups.Values)
            {
                group.Dispose();
            }
            _groups.Clear();
        }
    }
}
