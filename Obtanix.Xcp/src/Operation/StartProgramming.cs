/*
 * Opens programming on the device in two steps. It first sets the memory transfer address to the
 * given address, then sends a program-start command, and reports success once that second command
 * is answered. The state field records which reply is awaited, so a reply or a timeout goes to the
 * matching next step or resend. The block-transfer and size properties read the program-start
 * command, which exists only after the address step has been answered; before that the field is
 * null.
 */
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Starts a programming session on the device.
    /// </summary>
    internal class StartProgramming : XcpOperation
    {
        private readonly uint _address;
        private SetMta _setMta;
        private ProgramStart _programStart;
        private State _currentState;

        public StartProgramming(uint address, Action<XcpOperation> finished)
            : base(finished)
        {
            _address = address;
        }

        /// <summary>
        /// Whether or not device supports block transfer mode.
        /// </summary>
        public bool BlockTransferSupported => _programStart.BlockTransferSupported;

        /// <summary>
        /// Maximum Block size.
        /// If block transfer mode is not supported, will be zero.
        /// </summary>
        public int MaximumBlockSize => _programStart.MaximumBlockSize;

        /// <summary>
        /// Minimum separation time between subsequent commands
        /// when using block mode.
        /// </summary>
        public TimeSpan MinimumBlockSeperationTime => _programStart.MinimumSeperationTime;

        /// <summary>
        /// Maximum size of the command transfer object.
        /// </summary>
        public int MaximumCommandTransferObjectSize => _programStart.MaximumCommandTransferObjectSize;

        #region XcpOperation Members

        /// <summary>
        /// Allows only one run: once BeginExecute moves the state off Initialized, a second Execute
        /// call is refused by the base class.
        /// </summary>
        protected override bool CanExecute => _currentState == State.Initialized;

        protected override void BeginExecute()
        {
            SendSetMta();
        }

        private void SendSetMta()
        {
            _currentState = State.WaitForSetMta;
            _setMta = new SetMta(_address, ApplicationProtocolConfiguration);
            Send(_setMta);
        }

        protected override void SignalFinished(bool succeeded)
        {
            // Finished is set before the base runs the callbacks, so a late reply after this falls
            // through the CommandFinished switch and has no effect.
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                case State.WaitForSetMta:
                    _programStart = new ProgramStart(ApplicationProtocolConfiguration);
                    _currentState = State.WaitForProgramStart;
                    Send(_programStart);
                    break;
                case State.WaitForProgramStart:
                    SignalFinished(succeeded: true);
                    break;
            }
        }

        protected override void ContinueAfterTimeOut()
        {
            // A timeout resends the command object that was being awaited rather than going back
            // to the address step; in Initialized or Finished nothing is sent.
            switch (_currentState)
            {
                case State.WaitForSetMta:
                    Send(_setMta);
                    break;
                case State.WaitForProgramStart:
                    Send(_programStart);
                    break;
            }
        }

        #endregion

        private enum State
        {
            Initialized,
            WaitForSetMta,
            WaitForProgramStart,
            Finished,
        }
    }
}
