using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// The operations an application load runs on a device's session, in its protocol (XCP:
    /// XcpApplicationLoader, Servlink: ServlinkApplicationLoader). Disposing aborts the operation
    /// under way; nothing is reported after that.
    /// </summary>
    internal interface IApplicationLoader : IDisposable
    {
        bool SupportsProgramming { get; }

        /// <summary>The device's identification, which starts with the product it is.</summary>
        void ReadIdentification(Action<string> read, Action<string> failed);

        /// <summary>Whether the device wants the programming login (CreateProgrammingLogin) before Program.</summary>
        void ReadProgrammingProtection(Action<bool> read, Action<string> failed);

        IProgrammingSecurityLoginOperationFactory CreateProgrammingLogin();

        /// <summary>Writes the application; written gets the number of bytes written so far.</summary>
        void Program(ApplicationFile application, Action<long> written, Action finished, Action<string> failed);

        /// <summary>Restarts the programmed device into the application; restarted gets the outcome.</summary>
        void Restart(Action<SessionRequestResult> restarted);
    }
}
