using System;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.CanOpen
{
    /// <summary>
    /// The security of a CANopen node whose SID asks for a remote login: the user logs in at the
    /// device itself, so the tool offers no login of its own and holds no credentials; only
    /// level 0 (no security) is authorized from the tool.
    /// </summary>
    internal sealed class DASecurity : ISecurity
    {
        readonly Session _session;

        public DASecurity(Session session)
        {
            _session = session;
        }

        public event Action StateChanged;

        public SecurityDescriptor.AuthenticationTypes AuthenticationType
        {
            get { return SecurityDescriptor.AuthenticationTypes.RemoteLogin; }
        }

        public bool CanLogin
        {
            get { return false; }
        }

        public bool CommunicationLost
        {
            get { return !_session.IsConnected; }
        }

        public bool IsLoggedInWithCredentials
        {
            get { return false; }
        }

        public object LastLoginCredentials
        {
            get { return null; }
        }

        public bool AuthorizedAt(int level)
        {
            return level <= 0;
        }

        public void LogIn(object credentials, Action succeeded, Action<string> failed)
        {
            failed?.Invoke("Log in at the device: CANopen offers no login from the tool.");
        }
    }
}
