/*
 * Manages one CANopen remote node by chaining SDO uploads through callbacks: Connect reads the
 * vendor id, then the serial number, and on the first pass also the manufacturer software version.
 * After that, a SID document is obtained, either directly or through SidRequested, and assigning
 * it signals Connected. A timer repeats the vendor id and serial number reads to detect a swapped
 * device. A mismatch raises Aborted and disposes the session. A communication failure drops the
 * connection, enters Reconnecting and reruns the chain on a new Connection. Each status change
 * raises PropertyChanged("Status").
 */
namespace Obtanix.CanOpen
{
   using System;
   using System.ComponentModel;
   using Obtanix.Can;
   using Obtanix.DataAccess;
   using Obtanix.DataAccess.Security;
   using Obtanix.Sid;
   using Obtanix.Utility;

   internal sealed class Session : ISession
   {
      /// <summary>
      /// Each multiplexor packs an object index and a subindex: for example, 0x101804 is index
      /// 0x1018, subindex 4.
      /// </summary>
      const uint VendorIdMultiplexor = 0x101801;
      const uint SerialNumberMultiplexor = 0x101804;
      const uint MfctrSwVerMultiplexor = 0x100A00;
      /// <summary>
      /// For this vendor id, ApplicationId uses the software version alone, with no vendor prefix.
      /// </summary>
      const uint ObtanixVendorId = 368;
      /// <summary>
      /// Priority passed to Connection.Send for all identity reads.
      /// </summary>
      const int ExchangePriority = 250;
      const int IdentityCheckInterval = 2000;

      readonly ICanChannel _channel;
      readonly uint _remoteNodeId;
      /// <summary>
      /// Restarted after each serial number reply, so the identity is re-read while the session
      /// stays alive.
      /// </summary>
      readonly Timer _identityCheckTimer;
      /// <summary>
      /// When false, SearchForSid assigns a NullSidDocument instead of raising SidRequested.
      /// </summary>
      readonly bool _interfaceDescriptoinRequired;

      ISidDocument _sidDocument;

      /// <summary>
      /// Identity values stay null until first read. Later reads are compared against them, and
      /// Dispose clears them.
      /// </summary>
      uint? _vendorId;
      uint? _serialNumber;
      string _mfctrSwVer;

      Connection _connection;
      Status _status = new Status(Status.SessionStatus.Connecting);
      /// <summary>
      /// Holds the resends of connections that have already been disposed; Disconnect adds each
      /// connection's count before dropping it.
      /// </summary>
      int _communicationErrorCount;

      readonly TimeSpan _timeout;

      SessionConnectedDelegate _connected;
      ISecurity _security;

      /// <summary>
      /// Connect runs inside the constructor, so replies can arrive before callers subscribe. The
      /// Connected add accessor covers that case, and timer callbacks run on the shared
      /// synchronization context.
      /// </summary>
      public Session(uint remoteNodeId, ICanChannel channel, bool interfaceDescriptoinRequired, TimeSpan timeout)
      {
         _remoteNodeId = remoteNodeId;
         this.Identifier = remoteNodeId.ToString();
         _channel = channel;
         _interfaceDescriptoinRequired = interfaceDescriptoinRequired;
         _identityCheckTimer = new Timer(this.IdentityCheckTimerElapsed, null, SynchronizationContextProvider.Singleton.Context);
         _identityCheckTimer.Interval = IdentityCheckInterval;
         _timeout = timeout;
         this.Connect();
      }

      public void Dispose()
      {
         // Setting Disposed status first makes nested calls from Abort or event handlers return
         // here.
         if (this.IsDisposed)
         {
            return;
         }
         // Clearing the identity raises PropertyChanged for DeviceId, DeviceNetworkId and
         // ApplicationId while handlers are still attached.
         this.VendorId = null;
         this.MfctrSwVer = null;
         this.SerialNumber = null;
         this.Disconnect();
         this.SetStatus(Status.SessionStatus.Disposed);
         if (_sidDocument != null) { _sidDocument.Dispose(); }
         // Disposed is raised before ClearAllDelegates removes its handlers.
         if (this.Disposed != null) { this.Disposed(this); }
         _identityCheckTimer.Dispose();
         this.ClearAllDelegates();
      }

      public event PropertyChangedEventHandler PropertyChanged;

      public override string ToString()
      { 
         return this.DeviceNetworkId;
      }

      public event SessionConnectedDelegate Connected
      {
         add
         {
            _connected += value;
            // A handler added after the session is already connected is called at once, with false
            // for "was reconnecting".
            if (this.IsConnected)
            {
               value.Invoke(this, false);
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
         if (this.PropertyChanged != null)
         {
            this.PropertyChanged(this, new PropertyChangedEventArgs(info));
         }
      }

      public string Identifier { get; private set;  }

      uint? VendorId
      {
         set
         {
            // PropertyChanged fires only when the value actually changes, naming every property
            // derived from it.
            if (value != _vendorId)
            {
               _vendorId = value;
               this.NotifyPropertyChanged("DeviceId");
               this.NotifyPropertyChanged("DeviceNetworkId");
               this.NotifyPropertyChanged("ApplicationId");
            }
         }
      }

      uint? SerialNumber
      {
         set
         {
            if (value != _serialNumber)
            {
               _serialNumber = value;
               this.NotifyPropertyChanged("DeviceId");
               this.NotifyPropertyChanged("DeviceNetworkId");
            }
         }
      }      

      string MfctrSwVer
      {
         set
         {
            if (value != _mfctrSwVer)
            {
               _mfctrSwVer = value;
               this.NotifyPropertyChanged("ApplicationId");
            }
         }
      }

      public bool IsConnected
      {
         get
         {
            return _status.IsConnectedStatus;
         }
      }

      public bool IsDisposed
      {
         get
         {
            return _status.IsDisposedStatus;
         }
      }

      public bool IsLoggedInWithCredentials
      {
         get
         {
            return _security != null && _security.IsLoggedInWithCredentials;
         }
      }      

      public string DeviceId
      {
         get
         {
            // A null nullable formats as an empty string, so this is "-" before identification;
            // vendor 368 with serial 12345 gives "368-12345".
            return _vendorId.ToString() + "-" + _serialNumber.ToString();
         }
      }

      public string DeviceNetworkId
      {
         get
         {
            // Appends the node id, for example "368-12345-5" for node 5.
            return this.DeviceId + "-" + _remoteNodeId.ToString();
         }
      }

      public ApplicationIdentifier ApplicationId
      {
         get
         {
            if (!_vendorId.HasValue)
            {
               return new ApplicationIdentifier(string.Empty, string.Empty);
            }
            // Vendor 368 with version "V1.2" yields "V1.2"; vendor 42 yields "42-V1.2". Both use
            // the ".sid" extension.
            return new ApplicationIdentifier(_vendorId.Equals(ObtanixVendorId) ? _mfctrSwVer : _vendorId.ToString() + "-" + _mfctrSwVer, ".sid");
         }
      }

      public ISidDocument SidDocument
      {
         get
         {
            return _sidDocument;
         }
         set
         {
            // The document can be set only while none is held and only if it matches the current
            // ApplicationId. MfctrSwVerReceived clears it before a new search.
            if (_sidDocument != null || !value.Identifier.Equals(this.ApplicationId))
            {
               throw new InvalidOperationException("Invalid SID Document assignment");
            }
            _sidDocument = value;
            // Assigning the document completes the connect sequence.
            this.SignalConnected();
         }
      }

      public ISecurity Security
      {
         get
         {
            return _security;
         }
      }

      public void CreateSecurity()
      {
         // A DASecurity object is created only for SID documents that declare servlink security
         // with RemoteLogin authentication; otherwise security is null.
         bool supportsLogIn = this.SidDocument != null && this.SidDocument.SupportsServlinkSecurity &&
            this.SidDocument.SecurityDescriptor.ServlinkAuthenticationType == SecurityDescriptor.AuthenticationTypes.RemoteLogin;
         _security = supportsLogIn ? new DASecurity(this) : null;
      }      

      public string CommunicationStatistics
      {
         get
         {
            // Combines the resends of earlier connections with those of the current one.
            int communicationErrorCount = _communicationErrorCount + _connection.Resends;
            return this.DeviceNetworkId + ":\n  Communication Errors Total: " + communicationErrorCount.ToString() + "\n  Errors for this connection:\n    Retries " + _connection.Resends.ToString();
         }
      }

      public IDisposable LockIO(Action<SessionRequestResult> lockIOFinished, Action<string> lockIOFailed)
      {
         throw new NotSupportedException("Native Lock I/O does not exist for CanOpen.");
      }

      public void Reset(Action<SessionRequestResult> resetFinished)
      {
         // Reset reports NotSupported through the callback rather than throwing.
         resetFinished.Invoke(SessionRequestResult.NotSupported);
      }

      public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
      {
         getRunStatusFinished.Invoke(SessionRequestResult.NotSupported, true);
      }

      public bool SupportsSecurityLogIn
      {
         get
         {
            return _sidDocument != null && _sidDocument.SupportsServlinkSecurity;
         }
      }

      public bool SupportsSaveValues
      {
         get
         {
            return false;
         }
      }

      public bool SupportsLockIO
      {
         get
         {
            return false;
         }
      }

      public bool AuthorizedAt(int level)
      {
         // With no security object, every level counts as authorized.
         return _security == null || _security.AuthorizedAt(level);
      }

      public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed)
      {
         // Always returns false; SID documents reach this session through SidRequested or the
         // SidDocument setter.
         return false;
      }
      
      #region Connection Management

      public Connection Connection
      {
         get
         {
            return _connection;
         }
      }

      public uint RemoteNodeId
      {
         get
         {
            return _remoteNodeId;
         }
      }

      public Status Status
      {
         get
         {
            return _status;
         }
      }

      void SetStatus(Status.SessionStatus status)
      {
         // The new status is built with 0 as its second argument. Because of the Equals check,
         // setting the same status twice raises nothing.
         var updatedStatus = new Status(status, 0);
         if (!_status.Equals(updatedStatus))
         {
            _status = updatedStatus;
            this.NotifyPropertyChanged("Status");
         }
      }

      void Connect()
      {
         // Each call creates a fresh Connection and restarts the identity chain with the vendor id
         // read.
         _connection = new Connection(_remoteNodeId, _channel, _timeout);
         _connection.CommunicationFailed += this.CommunicationFailed;
         _connection.Send(new SdoUpload(VendorIdMultiplexor, this.VendorIdReceived), ExchangePriority);
      }

      void VendorIdReceived(IMessageExchange exchange, DataStream dataStream)
      {
         // Replies can still arrive after Disconnect has disposed the connection.
         if (_connection == null || _connection.IsDisposed)
         {
            return; //Dispose during async request
         }
         // A failed vendor id read ends the session; a failed serial number read does not.
         if (!exchange.DidSucceed)
         {
            Trace.WriteLine("Error: Vendor Id read on node " + _remoteNodeId.ToString() + " failed");
            this.Abort();
            return;
         }
         try
         {
            uint vendorId = dataStream.ReadUInt32();
            // A vendor id different from the previously read one means a different device:
            // DeviceIdentityChanged is raised, then the session aborts. On the first read there is
            // nothing to compare.
            if (_vendorId.HasValue && !vendorId.Equals(_vendorId))
            {
               Trace.WriteLine("ControlID changed. Was: " + _vendorId.ToString() + ", changed to: " + vendorId.ToString() + ".");
               if (this.DeviceIdentityChanged != null)
               {
                  this.DeviceIdentityChanged(this);
               }
               this.Abort();
               return;
            }
            else
            {
               this.VendorId = vendorId;
               // The serial number read is sent only after the vendor id is accepted.
               _connection.Send(new SdoUpload(SerialNumberMultiplexor, this.SerialNumberReceived), ExchangePriority);
            }
         }
         catch (Exception)
         {
            this.Abort();
         }
      }

      void SerialNumberReceived(IMessageExchange exchange, DataStream dataStream)
      {
         if (_connection == null || _connection.IsDisposed)
         {
            return; //Dispose during async request
         }
         try
         {
            uint serialNumber;
            // A failed serial number read is treated as serial 0 rather than aborting.
            if (!exchange.DidSucceed)
            {
               Trace.WriteLine("Serial number read on node " + _remoteNodeId.ToString() + " failed");
               serialNumber = 0;
            }
            else
            {
               serialNumber = dataStream.ReadUInt32();
            }
            // A changed serial number aborts without raising DeviceIdentityChanged.
            if (_serialNumber.HasValue && !serialNumber.Equals(_serialNumber))
            {
               this.Abort();
               return;
            }
            this.SerialNumber = serialNumber;            
            _identityCheckTimer.Start();
            // The software version is read only once per session. On a periodic check in Connected
            // status, neither branch runs, so only the timer restarts.
            if (_mfctrSwVer == null)
            {
               this.SignalIdentifyingDevice();
               _connection.Send(new SdoUpload(MfctrSwVerMultiplexor, this.MfctrSwVerReceived), ExchangePriority);
            }
            else if (_status.IsReconnectingStatus)
            {
               if (_sidDocument == null)
               {
                  this.SearchForSid();
               }
               else
               {
                  this.SignalConnected();
               }
            }
         }
         catch (Exception)
         {
            this.Abort();
         }
      }

      void IdentityCheckTimerElapsed()
      {         
         if (_connection == null || _connection.IsDisposed)
         {
            return; //Dispose during async request
         }
         // While other exchanges are pending, the check is postponed by restarting the timer
         // rather than queuing another read.
         if (_connection.HasPendingExchanges)
         {
            _identityCheckTimer.Start(); //Try again later
            return;
         }
         _connection.Send(new SdoUpload(VendorIdMultiplexor, this.VendorIdReceived), ExchangePriority);
      }

      void MfctrSwVerReceived(IMessageExchange exchange, DataStream dataStream)
      {
         if (_connection == null || _connection.IsDisposed)
         {
            return; //Dispose during async request
         }
         if (exchange.DidSucceed)
         {
            try
            {
               // The version is read as ASCII text; a decoding failure aborts the session.
               this.MfctrSwVer = dataStream.ReadString(System.Text.Encoding.ASCII);
               Trace.WriteLine("Mfctr SW Ver read on node " + _remoteNodeId.ToString() + " with a manufacturer software version of " + _mfctrSwVer);
            }
            catch
            {
               Trace.WriteLine("Mfctr SW Ver read on node " + _remoteNodeId.ToString() + " failed");
               this.Abort();
               return;
            }
         }
         else
         {
            Trace.WriteLine("Mfctr SW Ver read on node " + _remoteNodeId.ToString() + " failed");
            // If the device cannot report a version, a name is built from its identity, for
            // example "CANopen-42-7-5".
            this.MfctrSwVer = "CANopen-" + this.DeviceNetworkId;
         }
         // Clearing the document lets the SidDocument setter accept one that matches the new
         // ApplicationId.
         _sidDocument = null; //Go and load the new sid
         this.SearchForSid();
      }
      
      void SearchForSid()
      {
         SignalSearchingForSid();
         // The assignment or SidRequested runs later on the shared context, outside the SDO
         // callback. Assigning the NullSidDocument goes through the setter and signals Connected.
         SynchronizationContextProvider.Singleton.Context.Post((state) =>
         {
            if (!_interfaceDescriptoinRequired)
            {
               this.SidDocument = new NullSidDocument(this.ApplicationId);
            }
            else
            {               
               SidRequested?.Invoke(this);
            }
         }, null);
      }

      void Abort()
      {
         // Aborted is raised before Dispose clears the identity, so handlers can still read
         // DeviceId.
         if (this.Aborted != null)
         {
            this.Aborted(this);
         }
         this.Dispose();
      }

      void SignalIdentifyingDevice()
      {
         this.SetStatus(Status.SessionStatus.Identifying);
         if (this.IdentifyingDevice != null)
         {
            this.IdentifyingDevice(this);
         }
      }

      void SignalConnected()
      {
         // Captured before SetStatus overwrites the Reconnecting status, so handlers learn whether
         // this was a reconnect.
         bool wasReconnecting = _status.IsReconnectingStatus;
         this.SetStatus(Status.SessionStatus.Connected);
         if(_connected != null)
         {
            _connected(this, wasReconnecting);
         }
      }

      void SignalSearchingForSid()
      {
         this.SetStatus(Status.SessionStatus.Searching);
      }

      void SignalReconnecting()
      {
         // Repeated failures while already reconnecting neither reset the status nor raise
         // Reconnecting again.
         if (_status.IsReconnectingStatus)
         {
            return;
         }
         this.SetStatus(Status.SessionStatus.Reconnecting);
         if (this.Reconnecting != null)
         {
            this.Reconnecting(this);
         }
      }

      void Disconnect()
      {
         _identityCheckTimer.Stop();
         if (_connection != null)
         {
            // Resends are added to the total before the connection is disposed.
            _communicationErrorCount += _connection.Resends;
            // Unsubscribing first keeps the disposed connection from calling CommunicationFailed
            // again.
            _connection.CommunicationFailed -= this.CommunicationFailed;
            _connection.Dispose();
            _connection = null;
         }
      }

      void CommunicationFailed()
      {         
         if (this.IsDisposed)
         {
            return; //Dispose during async request
         }
         this.Disconnect();
         this.SignalReconnecting();
         // A Reconnecting handler may have disposed the session.
         if (this.IsDisposed)
         {
            return; //Dispose during async request
         }
         try
         {
            this.Connect();
         }
         catch (Exception e)
         {
            // A failed reconnect is only traced; the session stays in Reconnecting status.
            Trace.WriteLine(e.StackTrace);
         }
      }

      void ClearAllDelegates()
      {
         _connected = null;
         this.Reconnecting = null;
         this.IdentifyingDevice = null;
         this.Disposed = null;
         this.DeviceIdentityChanged = null;                 
      }

      #endregion

      /// <summary>
      /// Symbol tables, native save and native lock I/O are unavailable over CANopen; the two
      /// request methods throw NotSupportedException.
      /// </summary>
      public bool IsSymbolTableSupported { get { return false; } }

      public bool IsSidAvailable { get { return _sidDocument != null; } }

      public IDisposable SaveValues(Action<SessionRequestResult> saveFinished, Action<string> savefailed)
      {
         throw new NotSupportedException("CanOpen does not support native save values request");
      }
   }
}
