/*
 * Sends the unlock key to the device in one or more unlock commands. Each command carries the next
 * slice of the key together with the number of key bytes still to go, counting that slice. Each
 * reply triggers the next slice until the whole key is used, and then the operation reports
 * success. ResourceUnlocked reads the protection mask from the last unlock command's reply.
 */
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Unlocks a resource using the security algorithm.
    /// </summary>
    internal class UnlockResource : XcpOperation
    {
        private readonly byte[] _key;
        /// <summary>
        /// Index of the first key byte not yet sent; GetSubKey moves it forward.
        /// </summary>
        private int _keyPosition;
        private Unlock _unlock;
        private State _currentState;

        public UnlockResource(byte[] key, Action<XcpOperation> finished)
            : base(finished)
        {
            _key = key;
        }

        public bool ResourceUnlocked(CurrentResourceProtection resource)
        {
            return !_unlock.CurrentResourceProtection.HasFlag(resource);
        }

        public override void Abort()
        {
            _currentState = State.Aborted;
            base.Abort();
        }

        #region XcpOperation Members

        protected override bool CanExecute => _currentState == State.Initialized;

        protected override void BeginExecute()
        {
            _keyPosition = 0;
            _currentState = State.WaitForUnlock;
            SendNextUnlock();
        }

        private void SendNextUnlock()
        {
            // Counted before GetSubKey advances the position, so the first command for a 10-byte
            // key announces 10, and each later command announces what remains from the start of
            // its own slice.
            int remainingLength = _key.Length - _keyPosition;
            _unlock = new Unlock(GetSubKey(), remainingLength, ApplicationProtocolConfiguration);
            Send(_unlock);
        }

        private byte[] GetSubKey()
        {
            // A slice is at most two bytes shorter than the request limit. With a limit of 8, a
            // 10-byte key goes out as slices of 6 and 4, announcing 10 and then 4.
            int length = Math.Min(_key.Length - _keyPosition, RequestByteCountLimit - 2);
            var result = new byte[length];
            Array.Copy(_key, _keyPosition, result, 0, length);
            _keyPosition += length;
            return result;
        }

        protected override void CommandFinished(Command.Command command)
        {
            VerifyCurrentStateIs(State.WaitForUnlock);
            if (_keyPosition < _key.Length)
            {
                SendNextUnlock();
            }
            else
            {
                SignalFinished(succeeded: true);
            }
        }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void ContinueAfterTimeOut()
        {
            // A timeout restarts from the first key byte, because it is not known whether the
            // slice in flight reached the device.
            BeginExecute();
        }

        #endregion

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }

        private enum State
        {
            Initialized,
            WaitForUnlock,
            Finished,
            Aborted,
        }
    }
}
