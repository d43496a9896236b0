using System;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink.Request;
using Obtanix.Sid;

namespace Obtanix.Servlink
{
    /// <summary>
    /// Security of a Servlink device with user accounts: a LogIn request with an account name and
    /// password gets the security level the device grants that account; each (re)connection starts
    /// at level 0 and logs in again with the last credentials that succeeded.
    /// </summary>
    public class AccountBasedSecurity : ISecurity
    {
        private readonly ISession _session;
        private int _level;

        public AccountBasedSecurity(ISession session)
        {
            _session = session;
        }

        public event Action StateChanged;

        public SecurityDescriptor.AuthenticationTypes AuthenticationType => SecurityDescriptor.AuthenticationTypes.Account;

        public bool CanLogin => _session.Connection != null;

        public bool CommunicationLost => _session.Connection == null;

        public bool IsLoggedInWithCredentials => LastLoginCredentials != null;

        /// <summary>The credentials of the last successful login (with a changed password, see ChangePassword).</summary>
        public AccountBasedSecurityCredentials LastLoginCredentials { get; private set; }

        object ISecurity.LastLoginCredentials => LastLoginCredentials;

        public bool AuthorizedAt(int level)
        {
            return level <= _level;
        }

        public void LogIn(object credentials, Action succeeded, Action<string> failed)
        {
            var accountCredentials = credentials as AccountBasedSecurityCredentials;
            var connection = _session.Connection;
            if (accountCredentials == null)
            {
                failed?.Invoke("An account name and password are needed to log in.");
                return;
            }
            if (connection == null)
            {
                failed?.Invoke("The device is not connected.");
                return;
            }
            connection.Send(new LogIn(accountCredentials.Name, accountCredentials.Password, request =>
            {
                if (!request.DidSucceed)
                {
                    failed?.Invoke(request.IsSupported ? "The account name or password is not valid." : "The device does not support account login.");
                    return;
                }
                _level = ((LogIn)request).Level;
                LastLoginCredentials = accountCredentials;
                StateChanged?.Invoke();
                succeeded?.Invoke();
            }));
        }

        /// <summary>Keeps the new password of the logged-in account (changed on the device by the caller).</summary>
        public void ChangePassword(string newPassword)
        {
            if (LastLoginCredentials != null)
            {
                LastLoginCredentials = new AccountBasedSecurityCredentials(LastLoginCredentials.Name, newPassword);
            }
        }

        /// <summary>After a (re)connection: level 0, then the last login again; done runs either way.</summary>
        internal void Initialize(Action done)
        {
            _level = 0;
            StateChanged?.Invoke();
            if (LastLoginCredentials == null)
            {
                done();
                return;
            }
            var credentials = LastLoginCredentials;
            LogIn(credentials, done, message =>
            {
                LastLoginCredentials = null;
                StateChanged?.Invoke();
                done();
            });
        }
    }
}
