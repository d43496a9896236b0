using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;

namespace Obtanix.Update
{
    /// <summary>What an update factory asks of the application that runs the update.</summary>
    public interface IUpdateLoaderFactoryServiceProvider
    {
        /// <summary>Answers with the application's network and its session to the device (null when none is open).</summary>
        void GetNetwork(Action<INetwork, ISession> networkSupplied);

        /// <summary>Asks the user for an account login to the device.</summary>
        void GetSessionCredentials(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied);

        /// <summary>The device is of another platform than the update; accept continues anyway.</summary>
        void PlatformIdMismatch(Action accept);

        void StateChanged(string state);

        void BuildFailure(string failure);
    }
}
