using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// What the tool's connection takes from elsewhere than the user, each while it is set: the SID
    /// files of the sessions' applications, the account a session asks for before it connects, the
    /// fingerprint of a device's host key, and the login of a secured device once it has connected
    /// (true when a login was started). The application consults them before it asks the user; the
    /// ToolKit API sets them for the connection it asked for.
    /// </summary>
    public class ToolController
    {
        public ISidDocumentProvider SidProvider { get; set; }

        public Func<FingerPrint, FingerPrint> FingerprintConfirmationProvider { get; set; }

        public Func<ISession, AccountBasedSecurityCredentials> AccountSecurityCredentialsProvider { get; set; }

        public Func<Device, bool> SecurityCredentialsProvider { get; set; }
    }
}
