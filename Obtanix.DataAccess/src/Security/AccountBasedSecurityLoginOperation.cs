/*
 * Runs one login for a session by handing the stored account credentials to the session's
 * security, which reports through the succeeded or failed callback.
 */
using System;

namespace Obtanix.DataAccess.Security
{
    /// <summary>Logs a session in with an account name and password through its security.</summary>
    public partial class AccountBasedSecurityLoginOperation : ISecurityLoginOperation
    {
        private readonly ISession _session;
        private readonly AccountBasedSecurityCredentials _credentials;

        public AccountBasedSecurityLoginOperation(ISession session, AccountBasedSecurityCredentials credentials)
        {
            _session = session;
            _credentials = credentials;
        }

        public AccountBasedSecurityCredentials Credentials => _credentials;

        public void Login(Action succeeded, Action<string> failed)
        {
            // Without a session or a security, failed gets a message and succeeded never runs;
            // with a null failed callback nothing is reported at all.
            if (_session == null || _session.Security == null)
            {
                failed?.Invoke("The device does not support a login.");
                return;
            }
            _session.Security.LogIn(_credentials, succeeded, failed);
        }
    }
}
