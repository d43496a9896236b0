using System;
using System.Linq;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Connects to the slave (CONNECT, then GET_COMM_MODE_INFO when the slave offers the optional
    /// modes) and keeps what a connection needs from the replies. On a reconnect the CONNECT reply
    /// must equal the one of the first connect, or the connect fails.
    /// </summary>
    internal class ConnectOperation : XcpOperation
    {
        private readonly byte[] _expectedConnectReply;
        private Connect _connect;
        private GetCommModeInfo _getCommModeInfo;
        private State _currentState;

        /// <param name="expectedConnectReply">The reply of the first connect, or null on the first connect.</param>
        public ConnectOperation(byte[] expectedConnectReply, Action<XcpOperation> finished)
            : base(finished)
        {
            _expectedConnectReply = expectedConnectReply;
        }

        public byte[] ConnectReply => _connect?.Reply;

        public bool IsLittleEndian => _connect.IsLittleEndian;

        public int MaximumCommandTransferObjectSize => _connect.MaximumCommandTransferObjectSize;

        public int MaximumDataTransferObjectSize => _connect.MaximumDataTransferObjectSize;

        public bool SupportsProgramming => _connect.Resource.HasFlag(Resource.Pgm);

        /// <summary>Master block mode, which writes of more than one command need.</summary>
        public bool SupportsBlockTransfer => _getCommModeInfo != null && _getCommModeInfo.CommModeOptional.HasFlag(CommModeOptional.MasterBlockMode);

        public int MaximumBlockSize => _getCommModeInfo?.MaximumBlockSize ?? 0;

        public TimeSpan MinimumSeperationTime => _getCommModeInfo?.MinimumSeperationTime ?? TimeSpan.Zero;

        protected override bool CanExecute => _currentState == State.Initialized;

        protected override void BeginExecute()
        {
            _currentState = State.WaitForConnect;
            _connect = new Connect(ApplicationProtocolConfiguration);
            // An absent slave fails the attempt at once; the builder starts the next one.
            SendNoRetry(_connect);
        }

        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                case State.WaitForConnect:
                    if (_expectedConnectReply != null && !_expectedConnectReply.SequenceEqual(_connect.Reply))
                    {
                        System.Diagnostics.Trace.WriteLine("CONNECT reply differs from the one of the first connect.", "XCP");
                        SignalFinished(succeeded: false);
                        return;
                    }
                    if (!_connect.CommModeBasic.HasFlag(CommModeBasic.Optional))
                    {
                        SignalFinished(succeeded: true);
                        return;
                    }
                    _currentState = State.WaitForCommModeInfo;
                    _getCommModeInfo = new GetCommModeInfo(ApplicationProtocolConfiguration);
                    Send(_getCommModeInfo);
                    break;
                case State.WaitForCommModeInfo:
                    SignalFinished(succeeded: true);
                    break;
            }
        }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void ContinueAfterTimeOut()
        {
            Send(_currentState == State.WaitForConnect ? (Command.Command)_connect : _getCommModeInfo);
        }

        private enum State
        {
            Initialized,
            WaitForConnect,
            WaitForCommModeInfo,
            Finished,
        }
    }
}
