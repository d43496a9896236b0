using System;

namespace Obtanix.DataAccess
{
    /// <summary>Hands out one polling group per priority (update rate).</summary>
    public partial interface IParameterPollingGroupProvider : IDisposable
    {
        IParameterPollingGroup GetParameterPollingGroup(Priority priority);
    }
}
