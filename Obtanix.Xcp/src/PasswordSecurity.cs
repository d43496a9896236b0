/*
 * Keeps a password login for a device. LogIn first stores the credentials as pending and reads the
 * resource protection with GET_STATUS. Only if calibration is protected does it then run a
 * PasswordSecurityLoginOperation on CalPag with the password. A success turns the pending
 * credentials into the current ones, and a failure clears them; both raise StateChanged before
 * calling back. ReInitialize replays the last successful login after a reconnect and reports
 * initialized whatever the outcome.
 */
using System;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp
{
    /// <summary>
    /// The security of a device whose seed-key library needs a password: the user logs in with
    /// a level and its password (SecurityCredentials), which unlock the calibration resource when
    /// the device protects it. Levels up to the logged-in one are then authorized; a reconnect
    /// logs in again with the same credentials.
    /// </summary>
    internal class PasswordSecurity : SecurityBase
    {
        private readonly Session _session;
        private SecurityCredentials _credentials;
        /// <summary>
        /// Held until the login ends; on success they become the current credentials, while on
        /// failure the current credentials are cleared too.
        /// </summary>
        private SecurityCredentials _pendingCredentials;
        private Action _loginSucceeded;
        private Action<string> _loginFailed;

        public PasswordSecurity(Session session)
            : base(session)
        {
            _session = session;
            IsInitialized = true;
        }

        public override SecurityDescriptor.AuthenticationTypes AuthenticationType => SecurityDescriptor.AuthenticationTypes.Password;

        public override bool CanLogin => true;

        public override bool IsLoggedInWithCredentials => _credentials != null;

        public override object LastLoginCredentials => _credentials;

        public override bool AuthorizedAt(int level)
        {
            // Without credentials only level 0 and below count; logged in at level 2, levels 0 to
            // 2 are authorized and 3 is not.
            return level <= (_credentials == null ? 0 : _credentials.Level);
        }

        public override void LogIn(object credentials, Action succeeded, Action<string> failed)
        {
            var securityCredentials = credentials as SecurityCredentials;
            if (securityCredentials == null)
            {
                failed("A level and password are needed to log in.");
                return;
            }
            _pendingCredentials = securityCredentials;
            _loginSucceeded = succeeded;
            _loginFailed = failed;
            // A failed GET_STATUS also goes to LoginFailed, so the credentials are cleared and the
            // caller's failed callback runs.
            SendGetStatus(LoginFailed);
        }

        internal override void ReInitialize(Action<ISecurity> initialized)
        {
            if (_credentials == null)
            {
                initialized(this);
                return;
            }
            // Both outcomes call initialized, so a reconnect completes even when the repeated
            // login fails; the security then shows as not logged in.
            LogIn(_credentials, () => initialized(this), failure => initialized(this));
        }

        protected override void GetStatusSucceeded()
        {
            if (!CalibrationProtected)
            {
                LoginSucceeded();
                return;
            }
            new PasswordSecurityLoginOperation(Resource.CalPag, _session, _pendingCredentials.Password).Login(LoginSucceeded, LoginFailed);
        }

        private void LoginSucceeded()
        {
            _credentials = _pendingCredentials;
            SignalStateChanged();
            _loginSucceeded();
        }

        private void LoginFailed(string failure)
        {
            _credentials = null;
            SignalStateChanged();
            _loginFailed(failure);
        }
    }
}
