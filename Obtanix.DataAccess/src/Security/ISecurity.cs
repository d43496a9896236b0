using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// A session's security: which levels the current login authorizes and how to log in.
    /// Each protocol supplies its own.
    /// </summary>
    public partial interface ISecurity
    {
        /// <summary>Raised when CanLogin, CommunicationLost or the authorized level changes.</summary>
        event Action StateChanged;

        SecurityDescriptor.AuthenticationTypes AuthenticationType { get; }

        /// <summary>True once the device has told enough about its security to accept a login.</summary>
        bool CanLogin { get; }

        bool CommunicationLost { get; }

        bool IsLoggedInWithCredentials { get; }

        /// <summary>The credentials of the last successful login, or null.</summary>
        object LastLoginCredentials { get; }

        bool AuthorizedAt(int level);

        /// <summary>Logs in with credentials of the kind this security takes.</summary>
        void LogIn(object credentials, Action succeeded, Action<string> failed);
    }
}
