/*
 * Base class for CAN channel implementations. Subclasses supply the identifier, sending, receive
 * filtering and clearing, and report received frames and fatal errors through the protected
 * helpers. Dispose and the finalizer each test IsDisposed under a lock before calling
 * Dispose(bool). CheckDisposed lets subclasses reject calls after disposal.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.Can
{
    abstract class CanChannel : ICanChannel
    {
        public CanChannel(int maxCanPacketDataByteCount, ICanApplicationProtocolFactory applicationProtocolFactory)
        {
            IsDisposed = false;
            MaxCanPacketDataByteCount = maxCanPacketDataByteCount;
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Reports classic CAN unless a subclass overrides this virtual property.
        /// </summary>
        public virtual bool IsFD
        {
            get { return false; }
        }

        public int MaxCanPacketDataByteCount { get; private set; }


        #region Public methods

        public abstract string Identifier { get; }

        public abstract void Send(CanIdentifier identifier, byte[] data);

        public virtual event CanMessageReceived MessageReceived;
        

        public abstract void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended);

        #endregion


        #region Events

        public event System.Action<string> UnrecoverableError;

        protected void SignalUnrecoverableError(string error)
        {
            // The delegate is copied to a local before the null check. A handler that unsubscribes
            // between the check and the call then cannot cause a null invocation.
            System.Action<string> unrecoverableError = UnrecoverableError;
            unrecoverableError?.Invoke(error);
        }

        protected virtual void OnMessageReceived(ReceivedFrameInfo canFrameInfo)
        {
            CanMessageReceived messageReceived = MessageReceived;
            messageReceived?.Invoke(this, canFrameInfo);
        }

        #endregion


        #region Dispose methods


        ~CanChannel()
        {
            lock (this)
            {
                if (!IsDisposed)
                    // ReSharper disable once VirtualMemberCallInConstructor
                    Dispose(false);
            }
        }

        public void Dispose()
        {
            // Finalization is suppressed before disposing, so the finalizer will not run
            // Dispose(false) on an object already released here.
            GC.SuppressFinalize(this);
            lock (this)
            {
                if (!IsDisposed)
                    Dispose(true);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // IsDisposed only becomes true when this base implementation runs. Overrides therefore
            // need to call it, or the guards in Dispose, the finalizer and CheckDisposed never
            // take effect.
            IsDisposed = true;
        }

        protected void CheckDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format("CANInterface (channel {0})", Identifier));
        }

        public abstract void Clear();

        #endregion
    }
}
