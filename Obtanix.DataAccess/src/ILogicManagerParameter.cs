/*
 * A logic manager parameter has a descriptor, a value that is null while unvalued, a write with an
 * optional lock object, and membership in polling groups tracked per user.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public partial interface ILogicManagerParameter : IParameter
    {
        LogicManagerDescriptor Descriptor { get; }

        /// <summary>Null while unvalued.</summary>
        LogicManagerValue Value { get; }

        void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, object writeLock = null);

        void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user);

        void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user);
    }
}
