using System;
using System.Collections.Generic;
using Obtanix.DataAccess.Security;

namespace Obtanix.DataAccess
{
    /// <summary>Logs a device's session in, with remembered credentials or with a login operation.</summary>
    public partial class DeviceSecurity
    {
        private readonly Device _device;

        public DeviceSecurity(Device device)
        {
            _device = device;
        }

        /// <summary>Credentials of a kind a login can use: a level password or an account name.</summary>
        public bool IsValidCredentials(object credentials)
        {
            var levelCredentials = credentials as SecurityCredentials;
            if (levelCredentials != null)
            {
                return levelCredentials.Password != null;
            }
            var accountCredentials = credentials as AccountBasedSecurityCredentials;
            return accountCredentials != null && !string.IsNullOrEmpty(accountCredentials.Name);
        }

        /// <summary>
        /// Logs in with the credentials remembered for this device and SID specification. A
        /// session without security needs no login and succeeds at once. With retryOnFailure the
        /// login is tried a second time before the failure is reported.
        /// </summary>
        public void LogIn(IDictionary<DeviceIdAndSidSpecification, object> securityCredentials, Action succeeded, Action<string> failed, bool retryOnFailure)
        {
            var security = _device.Session.Security;
            if (security == null)
            {
                succeeded?.Invoke();
                return;
            }
            var key = new DeviceIdAndSidSpecification(_device.Identifier, _device.SidDocument?.Specification);
            object credentials;
            if (securityCredentials == null || !securityCredentials.TryGetValue(key, out credentials) || !IsValidCredentials(credentials))
            {
                failed?.Invoke("No credentials for " + key + ".");
                return;
            }
            security.LogIn(credentials, succeeded, failure =>
            {
                if (retryOnFailure)
                {
                    security.LogIn(credentials, succeeded, failed);
                    return;
                }
                failed?.Invoke(failure);
            });
        }

        public void LogIn(ISecurityLoginOperation loginOperation, Action succeeded, Action<string> failed)
        {
            loginOperation.Login(succeeded, failed);
        }
    }
}
