using System;
using System.ComponentModel;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The link to one device, as a protocol (XCP, Servlink, CANopen, VxService) keeps it. A
    /// session identifies the device, asks for its interface description (SidRequested, answered
    /// by setting SidDocument), establishes security and then raises Connected; on a lost link it
    /// raises Reconnecting and reconnects on its own.
    /// </summary>
    public partial interface ISession : INotifyPropertyChanged, IDisposable
    {
        /// <summary>A handler added while connected is called at once with wasReconnecting false.</summary>
        event SessionConnectedDelegate Connected;

        event Action<ISession> Reconnecting;

        event Action<ISession> SidRequested;

        event Action<ISession> IdentifyingDevice;

        event Action<ISession> Disposed;

        event Action<ISession> Aborted;

        event Action<ISession> DeviceIdentityChanged;

        event SessionCredentialsRequiredDelegate CredentialsRequested;

        event SessionFingerPrintConfirmationRequiredDelegete FingerPrintConfirmationRequested;

        /// <summary>The link-level identifier (host, CAN node, ...).</summary>
        string Identifier { get; }

        bool IsConnected { get; }

        bool IsDisposed { get; }

        bool IsLoggedInWithCredentials { get; }

        string DeviceId { get; }

        string DeviceNetworkId { get; }

        ApplicationIdentifier ApplicationId { get; }

        ISidDocument SidDocument { get; set; }

        ISecurity Security { get; }

        Status Status { get; }

        string CommunicationStatistics { get; }

        bool SupportsSecurityLogIn { get; }

        bool SupportsSaveValues { get; }

        bool SupportsLockIO { get; }

        void CreateSecurity();

        bool AuthorizedAt(int level);

        void Reset(Action<SessionRequestResult> resetFinished);

        void GetRunStatus(GetRunStatusResult getRunStatusFinished);

        IDisposable LockIO(Action<SessionRequestResult> lockIOFinished, Action<string> lockIOFailed);

        IDisposable SaveValues(Action<SessionRequestResult> saveFinished, Action<string> saveFailed);

        /// <summary>False when the protocol cannot read the interface description from the device.</summary>
        bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed);
    }
}
