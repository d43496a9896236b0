using System;
using System.ComponentModel;
using System.Threading;

using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;


namespace Obtanix.Xcp
{
  partial class Session : ISession, IDisposable
  {
    /// <summary>
    /// A handler added while already connected is called at once with false, as if it had seen the
    /// initial connect.
    /// </summary>
    public event SessionConnectedDelegate Connected
    {
      add
      {
        _connected += value;

        if (IsConnected)
        {
          value(this, false);
        }
      }
      remove
      {
        _connected -= value;
      }
    }


    public event Action<ISession> Reconnecting;

    public event Action<ISession> SidRequested;

    public event Action<ISession> IdentifyingDevice;

    public event Action<ISession> Disposed;

    public event Action<ISession> Aborted;

    public event Action<ISession> DeviceIdentityChanged;

    public event SessionCredentialsRequiredDelegate CredentialsRequested;

    public event SessionFingerPrintConfirmationRequiredDelegete FingerPrintConfirmationRequested;

    void NotifyPropertyChanged(string info)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(info));
      }
    }


    public string Identifier
    {
      get { return _transportChannelBuilder.Identifer; }
    }


    public bool IsConnected
    {
      get { return _status.IsConnectedStatus; }
    }


    /// <summary>
    /// True if the session has been disposed.
    /// </summary>
    public bool IsDisposed
    {
      get { return _status.IsDisposedStatus; }
    }


    /// <summary>
    /// True if the user has logged in with credientials to any target resource
    /// of the ECU.
    /// </summary>
    public bool IsLoggedInWithCredentials
    {
      get { return _security == null ? false : _security.IsLoggedInWithCredentials; }
    }



    /// <summary>
    /// Gets a unique identifier for this device.
    /// </summary>
    public string DeviceId
    {
      // Before the first GetId reply, _identificaton is null, so this is only a dash followed by
      // the channel identifier.
      get { return _identificaton + "-" + this.Identifier; }
    }


    /// <summary>
    /// Gets a unique identifier for this device across the network (world).
    /// </summary>
    public string DeviceNetworkId
    {
      get { return DeviceId; }
    }



    public ApplicationIdentifier ApplicationId
    {
      get
      {
        // A value derived from the GetId reply plus ".sid". The SidDocument setter compares
        // against it.
        return new ApplicationIdentifier(_identificaton, ".sid");
      }
    }


    public ISidDocument SidDocument
    {
      get { return _sidDocument; }
      set
      {
        // The document can be assigned only once per identification. InitialIdentification nulls
        // it to allow a new one. When a description is required, its Identifier must equal
        // ApplicationId.
        if ((_sidDocument != null) || (_isInterfaceDescriptionRequired && !value.Identifier.Equals(ApplicationId)))
        {
          throw new InvalidOperationException("Invalid SID Document assignment");
        }

        _sidDocument = value;
        // _sidDocument must be set before EstablishSecurity, which reads its security flags and
        // seed-key library path.
        _connection.SetXcpApplicationProtocolConfiguration(_sidDocument.XcpApplicationProtocolConfiguration);
        EstablishSecurity();
      }
    }


    void SecurityInitialized(DataAccess.Security.ISecurity security)
    {
      SignalConnected();
    }


    void SecurityInitializationFailed(string failure)
    {
      System.Diagnostics.Trace.WriteLine("XCP Security initialization failed: " + failure);
      Abort();
    }


    public DataAccess.Security.ISecurity Security
    {
      get { return _security; }
      // Any non-null value must derive from SecurityBase, or the cast throws.
      set { _security = (SecurityBase)value; }
    }



    public string CommunicationStatistics
    {
      get
      {
        // The total adds timeouts from connections already closed, which Disconnect accumulates,
        // to those of the current connection.
        return DeviceNetworkId + ":\n  Communication Errors Total: " + (_communicationErrorCount + Connection.TimeOutCount) +
        "\n" + Connection.CommunicationStatistics;
      }
    }



    /// <summary>
    /// Not supported for XCP.
    /// </summary>
    public System.IDisposable LockIO(Action<SessionRequestResult> lockIOFinished, Action<string> lockIOFailed)
    {
      throw new NotSupportedException("Native Lock I/O does not exist for XCP.");
    }



    public void Reset(Action<SessionRequestResult> resetFinished)
    {
      var protocolProgramResetOperation = new Operation.SingleCommandOperation(
        new Command.ProgramReset(this.SidDocument.XcpApplicationProtocolConfiguration), 
        ProgramResetFinished);

      // The callback is stored before Execute, so a link drop caused by the reset can report to it
      // through CommunicationFailed.
      _resetFinished = resetFinished;
      this.Connection.Execute(protocolProgramResetOperation);
    }


    void ProgramResetFinished(Operation.XcpOperation operation)
    {
      if (!operation.DidSucceed)
      {
        CommunicationFailed();
        return;
      }

      Action<SessionRequestResult> resetFinished = _resetFinished;
      _resetFinished = null;
      resetFinished(SessionRequestResult.Succeeded);
    }


    /// <summary>
    /// Fake Get Run Status.  Always responds true.
    /// </summary>
    public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
    {
      getRunStatusFinished(SessionRequestResult.NotSupported, true);
    }


    public bool SupportsSecurityLogIn
    {
      get
      {
        // Login is offered only when the SID declares XCP security and the active security is not
        // the seed-key-only XcpSecurity.
        return (_sidDocument == null) ?
          false :
          _sidDocument.SupportsXcpSecurity && !(_security is XcpSecurity);
      }
    }


    public bool SupportsSaveValues
    {
      // SAVE_VALUES doesn't exist in XCP. The concept may exist, because
      // the parameters themselves can be burned to NVRAM, but to save a
      // whole group of parameters together, no.
      get { return false; }
    }


    public bool SupportsLockIO
    {
      // Returning false here is what lets the SignalGenerator activate.
      get { return false; }
    }


    public bool AuthorizedAt(int level)
    {
      // With no security object, every level is treated as authorized.
      if (_security == null)
      {
        return true;
      }

      return _security.AuthorizedAt(level);
    }



    public bool GetSidFromDevice(Obtanix.Sid.ISidDocumentProvider sidProvider, Action<string> failed)
    {
      // Always false: this driver never reads the interface description from the unit.
      return false;
    }



    public Connection Connection
    {
      get { return _connection; }
    }


    /// <summary>The seed-key library named by the SID, once security is established.</summary>
    internal ExternalSeedKeyLibrary SeedKeyLibrary
    {
      get { return _securityDll; }
    }



    public Status Status
    {
      get { return _status; }
    }


    public bool IsSymbolTableSupported
    {
      get { return false; }
    }


    public bool IsSidAvailable
    {
      get { return _sidDocument != null; }
    }
  }
}
