using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>A parameter described by a ParameterDescriptor: a single value or an array.</summary>
    public partial interface IBasicOrArrayParameter : IParameter
    {
        ParameterDescriptor Descriptor { get; }

        /// <summary>The value; throws InvalidOperationException while unvalued.</summary>
        TextValue TextValue { get; }

        string Units { get; }

        IParameterDocument ParameterDocument { get; }

        void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user);

        void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user);
    }
}
