using System;

namespace Obtanix.DataAccess
{
    /// <summary>Reads its parameters over and over at its rate while they have users.</summary>
    public partial interface IParameterPollingGroup : IDisposable
    {
        void Add(IUpdateValue parameter, object user);

        void Remove(IUpdateValue parameter, object user);
    }
}
