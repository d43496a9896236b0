using System;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Tcp;
using Obtanix.VxService.Commands;
using Obtanix.VxService.Tcp;

namespace Obtanix.VxService.Operations
{
    /// <summary>
    /// Changes the password of the account the application's session is logged in with. The
    /// password is kept by the device's VxService, so the operation opens a VxService link of its
    /// own to the host of that session (a device on a TCP/IP network) and logs in with the same
    /// account; once logged in it is ready (ready), and BeginExecute sends the new password. A
    /// failure to connect or log in, a lost link and a refused password go to error. Callbacks
    /// arrive on the synchronization context of SynchronizationContextProvider.
    /// </summary>
    public sealed class ChangePasswordOperation : IDisposable
    {
        private readonly Action _ready;
        private readonly Action<string> _error;
        private readonly AccountBasedSecurityCredentials _credentials;
        private Session _session;

        public ChangePasswordOperation(INetwork network, ISession session, Action ready, Action<string> error)
        {
            _ready = ready;
            _error = error;
            _credentials = session?.Security?.LastLoginCredentials as AccountBasedSecurityCredentials;
            if (!(network is TcpNetwork) || session == null)
            {
                PostError("Changing the password needs a device connected over TCP/IP.");
                return;
            }
            if (_credentials == null)
            {
                PostError("Log in to the device with an account before changing its password.");
                return;
            }
            _session = new Session(new ConnectionBuilder(new NetworkProperties.DeviceIdentifier(HostOf(session.Identifier), Tcp.ApplicationProtocolFactory.DefaultPortNumber)),
                (exception, deviceId) => Failed("Unable to reach the change password service of " + deviceId + ": " + exception.Message));
            _session.CredentialsRequested += (vxSession, credentialsSupplied) => credentialsSupplied(_credentials);
            _session.Connected += SessionConnected;
            _session.Reconnecting += vxSession => Failed("The link to the change password service was lost.");
            _session.Aborted += vxSession => Failed("The change password service closed the link.");
        }

        /// <summary>True while the link is logged in and no password is being sent.</summary>
        public bool IsReady { get; private set; }

        /// <summary>
        /// The rules a new password follows: it is not empty and differs from the current one
        /// (oldPassword). message tells the broken rule, and is empty when there is none.
        /// </summary>
        public static bool IsPasswordValid(string oldPassword, string newPassword, out string message)
        {
            message = string.Empty;
            if (string.IsNullOrEmpty(newPassword))
            {
                message = "The new password must not be empty.";
            }
            else if (newPassword == oldPassword)
            {
                message = "The new password must differ from the current password.";
            }
            return message.Length == 0;
        }

        /// <summary>Sends the new password; finished runs when the device has taken it.</summary>
        /// <exception cref="InvalidOperationException">The operation is not ready.</exception>
        public void BeginExecute(string newPassword, Action finished)
        {
            if (!IsReady)
            {
                throw new InvalidOperationException("The change password service is not ready.");
            }
            IsReady = false;
            _session.Connection.Send(new ChangePassword(newPassword, command =>
            {
                if (_session == null)
                {
                    return;
                }
                IsReady = true;
                if (command.DidSucceed)
                {
                    finished();
                }
                else
                {
                    _error("The device refused the new password: " + command.Error);
                }
            }));
        }

        public void Dispose()
        {
            IsReady = false;
            if (_session != null)
            {
                var session = _session;
                _session = null;
                session.Dispose();
            }
        }

        private void SessionConnected(DataAccess.ISession session, bool isReconnecting)
        {
            if (_session == null)
            {
                return;
            }
            IsReady = true;
            _ready();
        }

        private void Failed(string message)
        {
            if (_session == null)
            {
                return;
            }
            Dispose();
            _error(message);
        }

        /// <summary>Told after the constructor returns, as the other outcomes are.</summary>
        private void PostError(string message)
        {
            SynchronizationContextProvider.Singleton.Context.Post(state => _error(message), null);
        }

        /// <summary>The host of a session identifier such as "10.1.2.3:666".</summary>
        private static string HostOf(string identifier)
        {
            int colon = identifier.LastIndexOf(':');
            int port;
            return colon > 0 && identifier.IndexOf(':') == colon && int.TryParse(identifier.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out port)
                ? identifier.Substring(0, colon)
                : identifier;
        }
    }
}
