using System;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Keeps a parameter name in step with another component: it asks for synchronization when
    /// its own name changes and takes over a name it is given.
    /// </summary>
    public interface IParameterNameSynchronizer
    {
        ParameterName ParameterName { get; }

        event Action<IParameterNameSynchronizer> SynchronizationRequsted;

        /// <summary>
        /// Takes over the parameter name of the synchronizer that asked for synchronization.
        /// </summary>
        void SynchronizeParameterName(IParameterNameSynchronizer parameterNameSynchronizer);
    }
}
