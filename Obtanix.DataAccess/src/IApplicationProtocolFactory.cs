using System;
using System.Threading;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A protocol (XCP, Servlink, CANopen, VxService) as a network uses it: builds its sessions
    /// (in the network-specific derived interfaces) and the parameters, update groups and save
    /// operations that go with them.
    /// </summary>
    public partial interface IApplicationProtocolFactory : IDisposable
    {
        IParameterBuilder ParameterBuilder { get; }

        /// <summary>An operation that saves the values of the groups to non-volatile memory; disposing it aborts it.</summary>
        IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate, ISession session, SynchronizationContext synchronizeObject);

        IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated);
    }
}
