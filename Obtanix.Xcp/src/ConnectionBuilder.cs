/*
 * Repeatedly sends an XCP connect request over a transport channel until one succeeds, then hands
 * a new Connection and the raw connect reply to the caller's callback. Each attempt gets a fresh
 * ConnectOperation and Reader. A failed reply, a communication failure or an exception while
 * sending each lead to another attempt, and only Abort or Dispose stop the loop. A null callback
 * is the aborted state, and it turns late failure notifications into no-ops.
 */
using System;
using Obtanix.Sid;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    sealed class ConnectionBuilder
    {
        private readonly ITransportChannel _transportChannel;
        private readonly byte[] _expectedConnectReply;
        private Action<Connection, byte[]> _connectionEstablished;
        private Reader _reader;
        private ConnectOperation _connectOperation;

        public ConnectionBuilder(ITransportChannel transportChannel, byte[] expectedConnectReply)
        {
            _transportChannel = transportChannel;
            _expectedConnectReply = expectedConnectReply;
        }

        public void Dispose()
        {
            Abort();
        }

        public void CreateConnection(Action<Connection, byte[]> finished)
        {
            // Cancels any attempt still running, so only the latest callback can be called.
            Abort();
            _connectionEstablished = finished;
            TrySendConnectRequest();
        }

        private void Abort()
        {
            _connectionEstablished = null;
            if (_connectOperation != null)
            {
                _connectOperation.Abort();
            }
            DisposeConnectOperation();
            DisposeReader();
        }

        private bool Aborted
        {
			get { return _connectionEstablished == null; }
		}

        private void DisposeConnectOperation()
        {
            if (_connectOperation != null)
            {
                _connectOperation.CommunicationFailed -= CommunicationFailed;
                _connectOperation.Dispose();
                _connectOperation = null;
            }
        }

        private void DisposeReader()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
        }

        private void SendConnectRequest()
        {
            _connectOperation = new ConnectOperation(_expectedConnectReply, ConnectFinished);
            _connectOperation.CommunicationFailed += CommunicationFailed;
            // The connect reader uses littleEndian false; the Connection built afterwards takes
            // its byte order from the connect operation.
            _reader = new Reader(null, _transportChannel, false);
            _transportChannel.Clear();
            _connectOperation.Execute(_transportChannel, _reader, new XcpApplicationProtocolConfiguration(), 0, null);
        }

        private void ConnectFinished(XcpOperation operation)
        {
            // The attempt's reader is always disposed here; a successful Connection creates its
            // own.
            DisposeReader();
            _connectOperation.CommunicationFailed -= CommunicationFailed;
            if (!_connectOperation.DidSucceed)
            {
                // A failed attempt is retried at once with a new request, with no attempt limit.
                TrySendConnectRequest();
                return;
            }
			// The new Connection takes the transport channel and the sizes, block settings and
			// byte order reported by the connect operation.
			_connectionEstablished(new Connection(_transportChannel, _connectOperation), _connectOperation.ConnectReply);
            DisposeConnectOperation();
        }

        private void TrySendConnectRequest()
        {
            try
            {
                SendConnectRequest();			// Send could fail if device not present
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Failed to send Connect request {0}", e), "Xcp");
                // Handled as a communication failure, posted so that the next attempt does not recurse.
                _transportChannel.SynchronizationContext.Post(state => CommunicationFailed(), null);
            }
        }

        private void CommunicationFailed()
        {
            if (Aborted)
            {
				return;														// since we may have destroyed the reader
            }
            // Handled like a failed reply, which leads to a retry.
            ConnectFinished(_connectOperation);
        }
    }
}
