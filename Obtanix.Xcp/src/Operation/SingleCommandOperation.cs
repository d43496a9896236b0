using System;

namespace Obtanix.Xcp.Operation
{
    /// <summary>Sends one command and finishes on its reply; a time out sends it again.</summary>
    internal class SingleCommandOperation : XcpOperation
    {
        private bool _started;

        public SingleCommandOperation(Command.Command command, Action<XcpOperation> finished)
            : base(finished)
        {
            Command = command;
        }

        /// <summary>The command, holding the reply once the operation succeeded.</summary>
        public Command.Command Command { get; }

        protected override bool CanExecute => !_started;

        protected override void BeginExecute()
        {
            _started = true;
            Send(Command);
        }

        protected override void CommandFinished(Command.Command command)
        {
            SignalFinished(succeeded: true);
        }

        protected override void ContinueAfterTimeOut()
        {
            Send(Command);
        }
    }
}
