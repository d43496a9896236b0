using System;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Sid;


namespace Obtanix.Xcp
{
  partial class Session : ISession, IDisposable
  {
    /// <summary>
    /// Does nothing when security already exists or the SID has no XCP security. SidDocument must
    /// already be assigned.
    /// </summary>
    public void CreateSecurity()
    {
      if (!SidDocument.SupportsXcpSecurity || _security != null)
      {
        return;
      }

      if (this.SidDocument.SecurityDescriptor.SecurityLevels == null)
      {
        throw new Exception("The SID file is missing expected security information. Please verify that the SID and security dll files are correct.");
      }

      Security = new PasswordSecurity(this);
    }


    /// <summary>
    /// Equal statuses are not re-announced, so repeated calls with the same status raise no
    /// PropertyChanged.
    /// </summary>
    void SetStatus(Status.SessionStatus status)
    {
      Status newStatus = new Status(status);
      if (!_status.Equals(newStatus))
      {
        _status = newStatus;
        NotifyPropertyChanged("Status");
      }
    }


    void TransportChannelCreated(ITransportChannel transportChannel)
    {
      _transportChannel = transportChannel;
      Connect();
    }


    void Connect()
    {
      // Posted so the connection is built on the session's synchronization context rather than on
      // the socket callback thread.
      _synchronizationContext.Post(
        delegate (object state)
        {
          // Null on the first connect. On reconnect it is the expected reply remembered from the
          // previous connection.
          _connectionBuilder = new ConnectionBuilder(_transportChannel, _expectedConnectReply);
          _connectionBuilder.CreateConnection(ConnectionCreated);
        },
        null);
    }


    void ConnectionCreated(Connection connection, byte[] expectedConnectReply)
    {
      _connection = connection;
      _expectedConnectReply = expectedConnectReply;
      _connectionBuilder = null;

      // Without block transfer the session disposes itself instead of reconnecting.
      if (!_connection.SupportsBlockTransfer)
      {
        Trace.WriteLine("Device does not support block transfer.");
        Abort();
        return;
      }

      // Disconnect removes this subscription before disposing the connection.
      _connection.CommunicationFailed += CommunicationFailed;

      try
      {
        // Without a description requirement a NullSidDocument is assigned directly, which leads
        // through EstablishSecurity to ProgrammingSecurity.
        if (_isInterfaceDescriptionRequired)
        {
          // During a reconnect the status stays Reconnecting. SubsequentIdentification relies on
          // that to re-establish security.
          if (!_status.IsReconnectingStatus)
          {
            SignalIdentifyingDevice();
          }

          SendGetIdentification();
        }
        else if (_sidDocument == null)
        {
          // Create NULL SID
          SidDocument = new NullSidDocument(_applicationId);
        }
        else
        {
          // A reconnect keeps the NULL SID; security is re-established and signals Connected.
          EstablishSecurity();
        }
      }
      catch (Exception e)
      {
        // Failures here are only traced, and the session keeps its current status.
        Trace.WriteLine("Session.ConnectionCreated( ): " + e.Message);
        Trace.WriteLine(e.StackTrace);
      }
    }



    void SendGetIdentification()
    {
      // The returned filename string is what identifies the unit, both at first connect and on
      // every periodic check.
      Operation.GetIdentification getIdentification = new Operation.GetIdentification(
        Command.GetId.GetIdRequestIdType.Asammc2Filename, GetIdentificationFinished);

      _connection.Execute(getIdentification);
    }


    void GetIdentificationFinished(Operation.XcpOperation getIdentification)
    {
      // A failed GetId disposes the session rather than retrying.
      if (!getIdentification.DidSucceed)
      {
        Abort();
        return;
      }
      string receivedId = ((Operation.GetIdentification)getIdentification).Identification;

      // A null identification means this is the first reply for this session.
      if (_identificaton == null)
      {
        InitialIdentification(receivedId);
        return;
      }

      SubsequentIdentification(receivedId);
    }


    void InitialIdentification(string receivedId)
    {
      _identificaton = receivedId;
      // Clearing the document lets the SidRequested handler assign one through the SidDocument
      // setter.
      _sidDocument = null;
      SearchForSid();
      _identityCheckTimer.Start();
    }


    void SubsequentIdentification(string receivedId)
    {
      // straight up memory compare of the strings.
      if (_identificaton.Equals(receivedId))
      {
        // Same unit: rearm the periodic check.
        _identityCheckTimer.Start();

        if (_status.IsReconnectingStatus)
        {
          // The link came back to the same unit, so security is redone; its callback then signals
          // Connected.
          EstablishSecurity();
        }

        return;
      }

      // restart everything...
      System.Diagnostics.Trace.WriteLine(string.Format(
        "ControlID changed. Was: {0}, changed to: {1}.",
        _identificaton,
        receivedId));

      if (DeviceIdentityChanged != null)
      {
        // A different unit ends this session; listeners must build a new one.
        DeviceIdentityChanged(this);
      }

      Abort();
    }


    void EstablishSecurity()
    {
      // An existing security object is reused across reconnects and only reinitialized.
      if (_security != null)
      {
        _security.ReInitialize(SecurityInitialized);
        return;
      }

      if (!_isInterfaceDescriptionRequired)
      {
        this.Security = new ProgrammingSecurity(this, SecurityInitialized, SecurityInitializationFailed);
        return;
      }

      if (!_sidDocument.SupportsXcpSecurity)
      {
        SignalConnected();
        return;
      }

      // Disposed in Dispose. Loaded from the path given in the SID configuration; a SID naming a
      // library that can't be loaded can't be used, as the SidDocument setter reports.
      try
      {
        _securityDll = new ExternalSeedKeyLibrary(_sidDocument.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath);
      }
      catch (DllNotFoundException e)
      {
        throw new InvalidOperationException(e.Message, e);
      }

      // Besides unlocking resources, we may need to log in with a password and/or
      // user credentials.  Determine whether we need do just that, and create
      // a Security object suited for the job.

      if (_securityDll.SupportsStandardXcpGetKey && !_securityDll.SupportsXcpGetKeyWithPassword)
      {
        // Seed-key only, no password: XcpSecurity unlocks resources, then calls
        // SecurityInitialized or SecurityInitializationFailed.
        this.Security = new XcpSecurity(this, SecurityInitialized, SecurityInitializationFailed);
        return;
      }

      // NOTE: PasswordSecurity will be used later, but not here.  
      // This is because it requires user input and it would be a mistake to ask the user at this 
      // time.
      // Since PasswordSecurity inherits SecurityBase, it can be used later as the Security.

      // If the interface description is required, the device is going to be updated and we need to
      // log in for calibration and programming.  The device needs to respond as expected, regardless of whether we have a security dll or not.
      // Therefore, it is legitimate to log in without unlocking resources.
      SignalConnected();
    }



    void ClearAllDelegates()
    {
      // Called last in Dispose, after Disposed has been raised.
      _connected = null;

      Reconnecting = null;
      IdentifyingDevice = null;
      Disposed = null;
      DeviceIdentityChanged = null;
    }



    void SignalIdentifyingDevice()
    {
      SetStatus(Status.SessionStatus.IdentifyingDevice);

      if (IdentifyingDevice != null)
      {
        IdentifyingDevice(this);
      }
    }


    void SignalConnected()
    {
      SetStatus(Status.SessionStatus.Connected);
      if (_connected != null)
      {
        // The second argument is true on every connect after the first, marking a reconnect.
        _connected(this, !_isInitialConnect);
      }
      _isInitialConnect = false;
    }


    void SignalSearchingForSid()
    {
      SetStatus(Status.SessionStatus.SearchingForInterfaceDescription);
    }


    void SearchForSid()
    {
      SignalSearchingForSid();
      // Posted so the handler runs after GetId handling returns. It is expected to assign
      // SidDocument.
      _synchronizationContext.Post(
        delegate (object state)
        {
          if (SidRequested != null)
          {
            SidRequested(this);
          }
        },
        null);
    }


    void IdentityCheckTimerElapsed()
    {
      // After a disconnect the timer is not rearmed; the next successful GetId rearms it.
      if (Connection == null || Connection.IsDisposed)
      {
        return;
      }

      // GetId is deferred while other exchanges are pending and retried after another interval.
      if (Connection.HasPendingExchanges)
      {
        _identityCheckTimer.Start();
        return;
      }

      SendGetIdentification();
    }


    void IdentityCheckTimerException(Exception e)
    {
      Trace.WriteLine(e, "XCP");
    }


    /// <summary>
    /// Aborted is raised while the session is still undisposed, and then it disposes itself.
    /// </summary>
    void Abort()
    {
      if (Aborted != null)
      {
        Aborted(this);
      }
      Dispose();
    }



    void SignalReconnecting()
    {
      // A run of failed attempts raises Reconnecting only once.
      if (_status.IsReconnectingStatus)
      {
        return;
      }

      SetStatus(Status.SessionStatus.Reconnecting);

      if (Reconnecting != null)
      {
        Reconnecting(this);
      }
    }


    void Disconnect()
    {
      _identityCheckTimer.Stop();
      _transportChannelBuilder.Abort();
      if (_transportChannel != null)
      {
        _transportChannel.Dispose();
        _transportChannel = null;
      }

      if (_connectionBuilder != null)
      {
        _connectionBuilder.Dispose();
        _connectionBuilder = null;
      }

      if (_connection != null)
      {
        _connection.CommunicationFailed -= CommunicationFailed;
        // Timeouts are folded into the session total before the connection is disposed, so
        // statistics survive reconnects.
        _communicationErrorCount += _connection.TimeOutCount;
        _connection.Dispose();
        _connection = null;
      }

      _resetFinished = null;
    }


    void CommunicationFailed()
    {
      if (IsDisposed)
      {
        return;
      }

      // A drop during a pending reset is expected and not counted as an error. The reset caller is
      // told CommunicationFailed instead.
      Action<SessionRequestResult> resetFinished = _resetFinished;
      _resetFinished = null;
      if (resetFinished == null)
      {
        _communicationErrorCount++;
      }

      Disconnect();
      SignalReconnecting();
      if (resetFinished != null)
      {
        resetFinished(SessionRequestResult.CommunicationFailed);
      }

      // A reset callback or a Reconnecting handler may have disposed the session, so check again
      // before reconnecting.
      if (IsDisposed)
      {
        return;
      }

      try
      {
        // Starts a fresh channel. Socket-level retries happen inside TransportChannel.
        _transportChannelBuilder.CreateChannel(TransportChannelCreated);
      }
      catch (Exception e)
      {
        Trace.WriteLine(e.StackTrace);
      }
    }



    /// <summary>
    /// Not supported.
    /// XCP does not have save values.
    /// </summary>
    public IDisposable SaveValues(Action<SessionRequestResult> saveFinished, Action<string> saveFailed)
    {
      throw new NotSupportedException("XCP does not support native save values request");
    }
  }
}
