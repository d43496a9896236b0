using System;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    /// <summary>
    /// Base of the XCP securities: reads which resources the slave protects (GET_STATUS) and
    /// answers the ISecurity questions. Without a login every level counts as authorized once the
    /// security is initialized, since XCP itself knows no levels.
    /// </summary>
    internal abstract class SecurityBase : ISecurity
    {
        private readonly Session _session;
        private CurrentResourceProtection _resourceProtection;

        protected SecurityBase(Session session)
        {
            _session = session;
        }

        public event Action StateChanged;

        public bool IsInitialized { get; protected set; }

        public virtual SecurityDescriptor.AuthenticationTypes AuthenticationType => SecurityDescriptor.AuthenticationTypes.None;

        public virtual bool CanLogin => false;

        public bool CommunicationLost => !_session.IsConnected;

        public virtual bool IsLoggedInWithCredentials => false;

        public virtual object LastLoginCredentials => null;

        public virtual bool AuthorizedAt(int level)
        {
            return IsInitialized;
        }

        public virtual void LogIn(object credentials, Action succeeded, Action<string> failed)
        {
            failed("This device does not take a login.");
        }

        /// <summary>Repeats the initialization after a reconnect; initialized is called when it is done.</summary>
        internal abstract void ReInitialize(Action<ISecurity> initialized);

        protected bool CalibrationProtected => _resourceProtection.HasFlag(CurrentResourceProtection.CalPag);

        protected bool ProgrammingProtected => _resourceProtection.HasFlag(CurrentResourceProtection.Pgm);

        protected void SendGetStatus(Action<string> failed)
        {
            var getStatus = new GetStatus(_session.SidDocument.XcpApplicationProtocolConfiguration);
            _session.Connection.Execute(new SingleCommandOperation(getStatus, operation =>
            {
                if (!operation.DidSucceed)
                {
                    failed("The device did not report its status.");
                    return;
                }
                _resourceProtection = getStatus.CurrentResourceProtection;
                GetStatusSucceeded();
            }));
        }

        protected abstract void GetStatusSucceeded();

        protected void SignalStateChanged()
        {
            StateChanged?.Invoke();
        }
    }
}
