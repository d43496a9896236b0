using System;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    /// <summary>
    /// One SDO transfer (CiA 301) of the object at a multiplexor (index &lt;&lt; 8 | sub-index),
    /// as a series of 8-byte request frames and the server's replies. Sdo writes a request
    /// whenever RequestPending is set and hands each reply to ReadReplyFrom; a reply that does not
    /// fit the transfer's state is ignored, and the transfer is started again after a time-out.
    /// An abort from the server ends the transfer without success.
    /// </summary>
    internal abstract class SdoExchange : IMessageExchange
    {
        public const byte AbortCommand = 0x80;
        public const int FrameSize = 8;

        readonly Action<IMessageExchange, DataStream> _finished;

        protected SdoExchange(uint multiplexor, Action<IMessageExchange, DataStream> finished)
        {
            Multiplexor = new Multiplexor(multiplexor);
            MultiplexorValue = multiplexor;
            _finished = finished;
        }

        public Multiplexor Multiplexor { get; }

        public uint MultiplexorValue { get; }

        public bool DidSucceed { get; private set; }

        public bool Aborted { get; private set; }

        public bool IsFinished { get; private set; }

        /// <summary>The code of the server's abort, when it sent one.</summary>
        public uint? AbortCode { get; private set; }

        /// <summary>A request frame is due.</summary>
        public bool RequestPending { get; protected set; }

        public void Abort()
        {
            Aborted = true;
            IsFinished = true;
        }

        /// <summary>Starts the transfer from its first request.</summary>
        public abstract void Restart();

        public void WriteRequestTo(DataStream dataStream)
        {
            var frame = new byte[FrameSize];
            WriteRequest(frame);
            RequestPending = false;
            dataStream.Write(frame);
        }

        public void ReadReplyFrom(DataStream dataStream)
        {
            var frame = new byte[FrameSize];
            var received = dataStream.ReadBytes((int)Math.Min(dataStream.BytesRemaining, FrameSize));
            Array.Copy(received, frame, received.Length);
            if (frame[0] == AbortCommand)
            {
                if (IsForThisObject(frame))
                {
                    AbortCode = BitConverter.ToUInt32(frame, 4);
                    Trace.WriteLine(string.Format("SDO transfer of {0} aborted by the node: 0x{1:X8}", Multiplexor, AbortCode));
                    Finish(false);
                }
                return;
            }
            ReadReply(frame);
        }

        protected abstract void WriteRequest(byte[] frame);

        protected abstract void ReadReply(byte[] frame);

        /// <summary>The value read, or the value written, from its first byte.</summary>
        protected abstract DataStream Result { get; }

        protected void Finish(bool didSucceed)
        {
            DidSucceed = didSucceed;
            IsFinished = true;
            RequestPending = false;
        }

        /// <summary>Raises the finished callback, unless the transfer was aborted by the client.</summary>
        public void SignalFinished()
        {
            if (!Aborted && _finished != null)
                _finished(this, DidSucceed ? Result : null);
        }

        /// <summary>Writes the command byte and the multiplexor of an initiate or abort frame.</summary>
        protected void WriteHeader(byte[] frame, byte command)
        {
            frame[0] = command;
            frame[1] = (byte)(MultiplexorValue >> 8);
            frame[2] = (byte)(MultiplexorValue >> 16);
            frame[3] = (byte)MultiplexorValue;
        }

        protected bool IsForThisObject(byte[] frame)
        {
            return frame[1] == (byte)(MultiplexorValue >> 8) && frame[2] == (byte)(MultiplexorValue >> 16) && frame[3] == (byte)MultiplexorValue;
        }

        /// <summary>The frame with which the client aborts the transfer.</summary>
        public byte[] AbortFrame(uint abortCode)
        {
            var frame = new byte[FrameSize];
            WriteHeader(frame, AbortCommand);
            BitConverter.GetBytes(abortCode).CopyTo(frame, 4);
            return frame;
        }

        public override string ToString()
        {
            return GetType().Name + " " + Multiplexor;
        }
    }
}
