/*
 * Opens a ServLink connection: it probes the device's SSH port and, if that answers and a
 * credentials callback exists, tunnels the ServLink port through an SSH local port forward;
 * otherwise it connects straight to the ServLink port. Socket callbacks are posted to the given
 * SynchronizationContext. There a Connect packet is written, and the Reader's AcceptConnect hands
 * the socket to a new connection and the stored finished callback. Host keys are approved from the
 * PKI cache or by a confirmation callback before credentials are requested, tested by a trial
 * login and kept for later attempts. Failed or unanswered attempts rerun Connect from a timer
 * until retries run out or the attempt is aborted.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using PkiCache.Core;
using Renci.SshNet;
using Renci.SshNet.Common;
using Obtanix.DataAccess;
using static Obtanix.DataAccess.Status;
using Obtanix.Utility;
using Obtanix.DataAccess.Security;

#endregion

namespace Obtanix.Servlink.Tcp
{
   /// <summary>
   /// Attempts to establish an ServLink TCP/IP connection to a specified device (optionally using an encrypted SSH tunnel).
   /// </summary>
   internal sealed class ConnectionBuilder : IConnectionBuilder, Reader.IListener
   {
      #region File scope constants

      /// <summary>
      /// Sent as the second size in the Connect packet, and also the buffer size of the
      /// BufferedStream that packets are written through.
      /// </summary>
      private const int MaximumReplySize = 4096;
      /// <summary>
      /// Sent as the first size in the Connect packet.
      /// </summary>
      private const int MaximumRequestSize = 4096;
      /// <summary>
      /// Applied to the socket in FinishConnecting once the TCP connect has completed.
      /// </summary>
      private const int SendTimeoutMillisec = 1500;
      /// <summary>
      /// Timer interval in milliseconds. FinishConnecting starts the timer even after a successful
      /// connect, so this is also how long the device has to answer the Connect packet before
      /// Connect tears the attempt down and starts again.
      /// </summary>
      private const int ConnectRetryInterval = 4000;
      /// <summary>
      /// The timer stops being restarted once _retries exceeds this value; each restart counts one.
      /// </summary>
      private const int MaxConnectionRetries = 60;
      /// <summary>
      /// Probed first; if nothing accepts here the builder falls back to a plain connection on the
      /// device's own port.
      /// </summary>
      private const int SshPort = 22;

      #endregion


      #region Constructors

      /// <summary>
      /// The timer gets Connect as its callback and the same synchronizing context, but is not
      /// started here.
      /// </summary>
      public ConnectionBuilder(Obtanix.Tcp.NetworkProperties.DeviceIdentifier deviceId, Action<Exception, string> connectionFailed, SynchronizationContext synchronizingObject)
      {
         _deviceId = deviceId;
         _connectionFailed = connectionFailed;
         _synchronizingObject = synchronizingObject;

         _connectTimer = new Obtanix.Utility.Timer(Connect, null, synchronizingObject);
         _connectTimer.Interval = ConnectRetryInterval;
      }

      #endregion


      #region IDisposable members

      /// <summary>
      /// Abort runs first so the finished callback is cleared before teardown, which keeps
      /// StartConnectTimer from rearming a timer that is disposed last.
      /// </summary>
      public void Dispose()
      {
         Abort();
         Credentials = null;
         _connectTimer.Dispose();
      }

      #endregion


      #region IConnectionBuilder members

      /// <summary>
      /// Set only after CredentialsSupplied has tested the account with a trial SSH login; while
      /// set, Connect skips the port probe and goes straight to the tunnel. Cleared when the tunnel
      /// cannot be opened or the host key is rejected.
      /// </summary>
      public object Credentials { get; private set; }
      public void CreateConnection( Action<IConnection> finished, CredentialsRequiredDelegate credentialsRequired, FingerPrintConfirmationRequiredDelegate fingerPrintConfirmationRequired, Action<SessionStatus> statusChanged )
      {
         // Tears down any attempt in progress, including sockets, tunnel and timer, before the new
         // delegates are stored.
         Abort();
         //at this point just store the finished delegate; it will be dispatched when the connection is completed
         _connectionEstablished = finished;
         _credentialsRequired = credentialsRequired;
         _fingerPrintConfirmationRequired = fingerPrintConfirmationRequired;
         // Each new request gets a fresh retry budget.
         _retries = 0;
         // The first attempt runs at once; later ones come from the timer.
         Connect();
      }

      /// <summary>
      /// Reuses the credentials and fingerprint callbacks from the last CreateConnection; if none
      /// was stored, the credentials callback is null and only the plain ServLink port is tried.
      /// </summary>
      public void WaitForReconnect(Action<IConnection> finished, Action<SessionStatus> statusChanged)
      {
         CreateConnection( finished, _credentialsRequired, _fingerPrintConfirmationRequired, statusChanged );
      }

      /// <summary>
      /// Same as WaitForReconnect: a full new attempt with the retry count reset.
      /// </summary>
      public void Reconnect(Action<IConnection> finished, Action<SessionStatus> statusChanged)
      {
         CreateConnection(finished, _credentialsRequired, _fingerPrintConfirmationRequired, statusChanged);
      }

      #endregion


      #region Instance methods

      /// <summary>
      /// Clearing the finished callback marks the attempt as abandoned: posted socket callbacks
      /// return early and StartConnectTimer no longer rearms.
      /// </summary>
      private void Abort()
      {
         _connectionEstablished = null;
         Disconnect();
      }

      /// <summary>
      /// Releases the current attempt's resources but keeps the callbacks, Credentials and accepted
      /// host key, so Connect can call it before each retry.
      /// </summary>
      private void Disconnect()
      {
         if ( _reader != null )
         {
            _reader.Dispose();
            _reader = null;
         }

         if ( _socket != null )
         {
            _socket.Close();
            _socket = null;
         }

         // The forward is stopped and unhooked before the SSH client that carries it is disposed.
         if ( _sshPortForward != null )
         {
            _sshPortForward.Stop();
            _sshPortForward.Exception -= OnPortForwardError;
            _sshPortForward = null;
         }

         if ( _sshClient != null )
         {
            try
            {
               _sshClient.Disconnect();
            }
            catch
            {
               // Connection may have been dropped
            }

            _sshClient.Dispose();
            _sshClient = null;
         }

         if ( _pkiService != null )
         {
            _pkiService = null;
         }

         // The IsDisposed check lets Disconnect still run after Dispose has released the timer.
         if ( _connectTimer != null && !_connectTimer.IsDisposed )
         {
            _connectTimer.Stop();
         }
      }

      #endregion


      #region IConnectionBuilder members

      /// <remarks>Don't ever change this, it is used to store/retrieve the security credentials</remarks>
      public string ConnectionIdentifier
      {
         // Also the key passed to the credentials and failure callbacks.
         get { return _deviceId.ToString(); }
      }

      #endregion


      #region Reader.IListener members

      /// <summary>
      /// Called by the Reader when the device answers the Connect packet. The new connection takes
      /// the socket, so the fields are cleared and Disconnect can no longer close it; the retry
      /// timer started in FinishConnecting is stopped before the finished callback runs.
      /// </summary>
      public void AcceptConnect(DataStream serviceData)
      {
         try
         {
            _reader.Dispose();
            _reader = null;

            IConnection connection = Connection.CreateConnection(_socket, serviceData, _deviceId.Host, _synchronizingObject);
            _socket = null;
            _inputStream = null;
            _outputStream = null;

            _connectTimer.Stop();

            _connectionEstablished(connection);
         }
         catch ( Exception e )
         {
            // Errors are only traced; if one came before the timer was stopped, a retry still
            // follows.
            Trace.WriteLine(string.Format( "ConnectionBuilder.AcceptConnect( ) error on {0} \n{1}", _deviceId.Host, e.Message ));
            Trace.WriteLine(e.StackTrace);
         }
      }

      public void AcceptMessage(DataStream serviceData)
      {
      }

      public void AcceptTransportError()
      {
      }

      #endregion


      #region Private methods

      /// <summary>
      /// Entry point for first attempts and every timer tick. Stored credentials mean the host key
      /// and account were already approved, so the tunnel is opened directly; the cast relies on
      /// CredentialsSupplied storing only AccountBasedSecurityCredentials.
      /// </summary>
      private void Connect()
      {
         Disconnect();

         if (Credentials != null)
         {
            OpenSshSocket((AccountBasedSecurityCredentials) Credentials);
            return;
         }
         
         CheckIfSshPortIsListening();
      }

      /// <summary>
      /// Only a synchronous BeginConnect failure falls back here; an asynchronous one is seen in
      /// FinishSshPortListeningCheck.
      /// </summary>
      private void CheckIfSshPortIsListening()
      {
         try
         {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _socket.BeginConnect(_deviceId.Host, SshPort, FinishSshPortListeningCheck, null);
         }
         catch
         {
            Disconnect();
            TryConnectionOverServlinkPort();
         }
      }

      /// <summary>
      /// The probe socket only tells whether port 22 accepts and is closed either way. A null
      /// finished callback or socket means the attempt was aborted or torn down meanwhile. Example:
      /// port 22 refuses, Connected is false, so the plain ServLink port is tried next.
      /// </summary>
      private void FinishSshPortListeningCheck(IAsyncResult result)
      {
         _synchronizingObject.Post( state =>
         {
            if ( _connectionEstablished == null || _socket == null )
            {
               return;
            }

            var socketConnected = _socket.Connected;

            _socket.Close();
            _socket = null;

            if ( socketConnected && _credentialsRequired != null )
            {
               ValidateFingerPrint();
            }
            else
            {
               TryConnectionOverServlinkPort();
            }

         }, null);

      }

      /// <summary>
      /// Logs in with placeholder credentials only so the server presents its host key to
      /// FingerPrintReceived; any failure, such as an authentication error, is just traced, and the
      /// client is then unhooked, disconnected and disposed.
      /// </summary>
      private void ValidateFingerPrint()
      {
         SshClient sshClient = null;
         // Cleared so a key approved in an earlier attempt cannot satisfy VerifyAcceptedHostKey
         // for this one.
         _acceptedHostKey = null;

         try
         {
            sshClient = new SshClient(_deviceId.Host, SshPort, "dummy", "dummy");
            sshClient.HostKeyReceived += FingerPrintReceived;
            sshClient.Connect();
         }
         catch ( Exception e )
         {
            Trace.WriteLine(string.Format("Unable to validate fingerprint for {0} \n{1}", _deviceId.Host, e.Message));
         }
         finally
         {
            if ( sshClient != null )
            {
               sshClient.HostKeyReceived -= FingerPrintReceived;
               sshClient.Disconnect();
               sshClient.Dispose();
            }
         }
      }

      /// <summary>
      /// A key already approved in the PKI cache is accepted and credentials are requested;
      /// otherwise the user is asked to confirm, with messages naming the product without its
      /// version. Both callbacks are posted to the synchronizing context, not called here.
      /// </summary>
      private void FingerPrintReceived(object sender, HostKeyEventArgs e)
      {
         _pkiService = new PkiService("");
         var fingerPrint = new FingerPrint(e.FingerPrint, e.HostKeyName, e.KeyLength, _deviceId.Host);

         if (_pkiService.IsApprovedFingerprint(fingerPrint.KeyAsText, fingerPrint.HostName))
         {
            _acceptedHostKey = fingerPrint.KeyAsText;
            _synchronizingObject.Post( state => _credentialsRequired(ConnectionIdentifier, CredentialsSupplied), null );
         }
         else
         {
            var p = GetCurrentProcessDetails( includeVersionNumber: false );

            fingerPrint.Message = _pkiService.GetFingerprintMessage(fingerPrint.KeyAsText, fingerPrint.HostName, p.Name);
            fingerPrint.HelpMessage = _pkiService.GetFingerprintHelpMessage(p.Name);

            _synchronizingObject.Post( state => _fingerPrintConfirmationRequired( fingerPrint, FingerPrintConfirmed ), null );
         }
      }

      /// <summary>
      /// The decision goes to the PKI service with versioned process details and its result is
      /// traced. A trusted key is recorded and credentials are requested directly; a rejected one
      /// clears stored credentials, tears down the attempt, arms a retry and reports the failure.
      /// </summary>
      private void FingerPrintConfirmed( FingerPrint fingerPrint )
      {
         if (_pkiService != null)
         {
            Trace.WriteLine( _pkiService.ProcessFingerprint( fingerPrint.KeyAsText, fingerPrint.HostName, fingerPrint.CanTrust, fingerPrint.CanCache, GetCurrentProcessDetails( true ) ) );
         }

         if (fingerPrint.CanTrust)
         {
            _acceptedHostKey = fingerPrint.KeyAsText;
            // Now the server can continue with the credentials request
            _credentialsRequired( ConnectionIdentifier, CredentialsSupplied );
         }
         else
         {
            Trace.WriteLine(string.Format("Unable to establish secure connection to host: {0}", _deviceId.Host));
            _acceptedHostKey = null;
            Credentials = null;

            Disconnect();
            StartConnectTimer();
            _connectionFailed(new Exception("Unable to establish secure connection to host"), ConnectionIdentifier);
         }
      }

      /// <summary>
      /// Null means nothing was supplied: the failure is reported and no retry is armed.
      /// Credentials failing the trial login cause the request to be posted again, so the prompt
      /// repeats until valid ones or null arrive.
      /// </summary>
      private void CredentialsSupplied(AccountBasedSecurityCredentials credentials)
      {
         if ( credentials == null)
         {
            const string message = "Security credentials were not supplied. ";
            Trace.WriteLine(message + ConnectionIdentifier);
            _connectionFailed(new NullReferenceException(message), ConnectionIdentifier);
            return;
         }

         if (!CredentialsValid(credentials))
         {
            _synchronizingObject.Post(state => _credentialsRequired(ConnectionIdentifier, CredentialsSupplied), null);
            return;
         }

         Credentials = credentials;
         OpenSshSocket((AccountBasedSecurityCredentials) Credentials);
      }

      /// <summary>
      /// A throwaway login that trusts only the accepted host key. A wrong name or password raises
      /// SshAuthenticationException; any other error, including a refused host key, is traced; both
      /// give false.
      /// </summary>
      private bool CredentialsValid(AccountBasedSecurityCredentials credentials)
      {
         SshClient sshClient = null;
         try
         {
            sshClient = new SshClient(_deviceId.Host, SshPort, credentials.Name, credentials.Password);
            sshClient.HostKeyReceived += VerifyAcceptedHostKey;
            sshClient.Connect();

            return true;
         }
         catch (SshAuthenticationException)
         {
            return false;
         }
         catch (Exception e)
         {
            Trace.WriteLine(string.Format("Unable to validate credentials for {0} \n{1}", _deviceId.Host, e.Message));
            return false;
         }
         finally
         {
            if (sshClient != null)
            {
               sshClient.Disconnect();
               sshClient.Dispose();
            }
         }
      }

      private PkiParentProcessDetails GetCurrentProcessDetails(bool includeVersionNumber = true)
      {
         try
         {
            var assembly = System.Reflection.Assembly.GetEntryAssembly();
            var productName = assembly.GetCustomAttribute<System.Reflection.AssemblyProductAttribute>().Product;

            if (includeVersionNumber)
            {
               var version = assembly.GetName().Version.ToString();

               return new PkiParentProcessDetails(productName + " " + version, "");
            }

            return new PkiParentProcessDetails( productName, "" );
         }
         catch (Exception)
         {
            return new PkiParentProcessDetails( "ToolKit", "" );
         }
      }

    
      /// <summary>
      /// Builds the encrypted route: an SSH login trusting only the accepted key, a local forward
      /// from the IPv6 loopback to the device's ServLink port, and an asynchronous connect to that
      /// forward, completed in FinishConnecting.
      /// </summary>
      private void OpenSshSocket(AccountBasedSecurityCredentials credentials)
      {
         try
         {
            _sshClient = new SshClient(_deviceId.Host, SshPort, credentials.Name, credentials.Password);
            _sshClient.HostKeyReceived += VerifyAcceptedHostKey;
            _sshClient.Connect();

            _sshPortForward = new ForwardedPortLocal(IPAddress.IPv6Loopback.ToString(), _deviceId.Host, (uint) _deviceId.Port);
            _sshPortForward.Exception += OnPortForwardError;
            _sshClient.AddForwardedPort(_sshPortForward);
            _sshPortForward.Start();

            _socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
            // The bound port is read after Start, once the forward is listening.
            _socket.BeginConnect(IPAddress.IPv6Loopback, (int)_sshPortForward.BoundPort, FinishConnecting, null);
         }
         catch (Exception e)
         {
            Trace.WriteLine(string.Format("Unable to connect to host: {0} \n{1}", _deviceId.Host, e.Message));
            // Clearing Credentials makes the next attempt probe and ask for credentials again
            // instead of repeating a failing login.
            Credentials = null;
            Disconnect();
            StartConnectTimer();
         }
      }

      /// <summary>
      /// Trust requires an exact, case-sensitive match with the approved key text; with no approved
      /// key every key is refused.
      /// </summary>
      private void VerifyAcceptedHostKey(object sender, HostKeyEventArgs e)
      {
         var key = new FingerPrint(e.FingerPrint, e.HostKeyName, e.KeyLength, _deviceId.Host).KeyAsText;
         e.CanTrust = _acceptedHostKey != null && string.Equals(key, _acceptedHostKey, StringComparison.Ordinal);
      }

      /// <summary>
      /// Raised when the tunnel fails; the whole attempt is torn down and retried through the
      /// timer.
      /// </summary>
      public void OnPortForwardError(object sender, ExceptionEventArgs e)
      {
         Trace.WriteLine(string.Format("Unable to create tunnel to host: {0} \n{1}", _deviceId.Host, e.Exception.Message));
         Disconnect();
         StartConnectTimer();
      }

      /// <summary>
      /// Unencrypted IPv4 path; a synchronous failure arms a retry, an asynchronous one is handled
      /// in FinishConnecting.
      /// </summary>
      private void TryConnectionOverServlinkPort()
      {
         try
         {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _socket.BeginConnect(_deviceId.Host, _deviceId.Port, FinishConnecting, null);
         }
         catch (Exception e)
         {
            Trace.WriteLine(string.Format("Unable to establish connection to host: {0} \n{1}", _deviceId.Host, e.Message));
            Disconnect();
            StartConnectTimer();
         }
      }

      /// <summary>
      /// Shared completion for direct and tunnelled connects. The timer starts in finally even on
      /// success, so an unanswered Connect packet leads to a full retry; AcceptConnect stops it
      /// when the answer arrives.
      /// </summary>
      private void FinishConnecting(IAsyncResult result)
      {
         _synchronizingObject.Post(state =>
         {
            if (_connectionEstablished == null)
            {
               return;
            }

            // Captured before EndConnect so only failures after a real connect are traced; refused
            // connects retry quietly.
            var connected = (_socket != null) && _socket.Connected;

            try
            {
               // EndConnect throws for a failed connect, and a null socket throws here too; both
               // reach the catch.
               _socket.EndConnect(result);
               _socket.SendTimeout = SendTimeoutMillisec;
               _socket.NoDelay = true;

               // The stream owns the socket, so disposing it closes the socket. The read timeout
               // of Int32.MaxValue milliseconds is about 24.8 days.
               _inputStream = new NetworkStream(_socket, true);
               _inputStream.ReadTimeout = Int32.MaxValue;
               // Packet.WriteTo flushes this buffer after every packet.
               _outputStream = new BufferedStream(_inputStream, MaximumReplySize);
               SendConnectPacket();
            }
            catch (Exception e)
            {
               if (connected)
               {
                  Trace.WriteLine(string.Format("ConnectionBuilder finish connecting failure on {0} \n{1}", _deviceId.Host, e.Message));
               }
               Disconnect();
            }
            finally
            {
               StartConnectTimer();
            }
         }, null);
      }

      /// <summary>
      /// The Reader, with this builder as listener, exists before the Connect packet goes out.
      /// Example: 4096 for both sizes is sent as 0x00 0x00 0x04 0x10 0x00 0x10 0x00.
      /// </summary>
      private void SendConnectPacket()
      {
         try
         {
            _reader = new Reader(_inputStream, this);
            Packet.CreateConnect(MaximumRequestSize, MaximumReplySize).WriteTo(_outputStream);
         }
         catch (Exception e)
         {
            Trace.WriteLine(string.Format("ConnectionBuilder send connect packet failure on {0} \n{1}", _deviceId.Host, e.Message));
            Disconnect();
            StartConnectTimer();
         }
      }

      /// <summary>
      /// Does nothing once aborted or when the budget is spent: with counts 0 through 60 allowed,
      /// the timer starts at most 61 times per CreateConnection.
      /// </summary>
      private void StartConnectTimer()
      {
         if ( _connectionEstablished == null  || _retries > MaxConnectionRetries )
         {
            return;
         }

         _retries++;
         _connectTimer.Start();
      }

      #endregion

      #region Fields

      private readonly Obtanix.Tcp.NetworkProperties.DeviceIdentifier _deviceId;
      private readonly SynchronizationContext _synchronizingObject;
      private Socket _socket;
      private Stream _inputStream;
      private Stream _outputStream;
      /// <summary>
      /// Non-null only while a connection is wanted; Abort clears it, which stops posted callbacks
      /// and retries.
      /// </summary>
      private Action<IConnection> _connectionEstablished;
      private Reader _reader;
      private Obtanix.Utility.Timer _connectTimer;
      /// <summary>
      /// Timer starts since the last CreateConnection.
      /// </summary>
      private int _retries;
      private ForwardedPortLocal _sshPortForward;
      private SshClient _sshClient;
      /// <summary>
      /// Set per fingerprint check; FingerPrintConfirmed records the decision only while it is set.
      /// </summary>
      private PkiService _pkiService;
      /// <summary>
      /// Host key text approved in this attempt; VerifyAcceptedHostKey compares against it.
      /// </summary>
      private volatile string _acceptedHostKey;
      private readonly Action<Exception, string> _connectionFailed;
      private CredentialsRequiredDelegate _credentialsRequired;
      private FingerPrintConfirmationRequiredDelegate _fingerPrintConfirmationRequired;

      #endregion
   }
}
