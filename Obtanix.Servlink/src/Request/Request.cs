// Servlink requests, as this implementation defines them (the code holds only the framing): each
// request and each reply travels as the payload of one Request packet (Tcp/Packet.cs: type byte,
// big-endian 16-bit length, payload). All numbers are big-endian; text is ASCII ending in a zero byte.
//
//   request = directive (u8), arguments
//   reply   = directive (u8, the request's), result (u8), reply arguments (only when result is Success)
//
// Result: 0 Success, 1 NotSupported (directive unknown to the device), 2 SecurityLockout (the logged-in
// level is too low), 3 InvalidHandle, 4 ReadOnly (write refused), 5 InvalidValue (wrong type id, count or
// range), 6 Failed (anything else).
//
//   directive               arguments                                       reply arguments
//   0x01 ReadValue          handle u32                                      value
//   0x02 WriteValue         handle u32, type id u8, value                   -
//   0x03 ReadMultipleValues count u16, count x handle u32                   count u16, count x (result u8, value if 0)
//   0x04 ReadArray          handle u32, begin u32, count u16                count u16, count x element value
//   0x05 WriteArray         handle u32, begin u32, type id u8, count u16,   count u16 (elements written)
//                           count x element value
//   0x06 GetValueHandle     name                                            handle u32
//   0x07 ReadBytes          handle u32, begin u32, count u32                data type u8, bytes available u32,
//                                                                           n u16, n bytes (n <= count)
//   0x08 GetApplicationId   -                                               identifier
//   0x09 LogIn              account name, password                          level u8
//   0x20 Shutdown           -                                               -
//   0x21 ProgrammingLogIn   key                                             -
//   0x22 GetProgrammingSeed -                                               n u16, n bytes (the seed)
//   0x23 BeginProgramming   -                                               -
//   0x24 ProgramData        address u32, n u16, n bytes                     -
//   0x25 EndProgramming     byte count u32, checksum u32                    -
//
// A value is encoded as its SID data type encodes it (IDataTypeDescriptor.WriteValueToStream), the type
// id is the data type's Servlink type id (WriteServlinkTypeIdToStream). ReadBytes with count 0 returns the
// data type and size only; the named value "__SID" holds the gzip'd SID XML (data type 1). The connect
// exchange is a Connect packet each way: the client's receive and send buffer sizes, and the device's
// receive and send buffer sizes plus 3 (u16 each), which bound every later request and reply payload.
//
// Programming (Programming.DeviceProgrammer): a device that protects programming gives a seed (an empty
// one when it does not) and takes a key computed from it (ProgrammingLogIn, Failed for a wrong key);
// BeginProgramming then erases the device's application (SecurityLockout without the key's login);
// ProgramData writes bytes of the new application image (InvalidValue outside the device's application
// memory, Failed before BeginProgramming); EndProgramming gives the count and the sum (modulo 2^32) of
// the bytes written, and the device, once they match what it received (InvalidValue otherwise) and the
// image holds an application, restarts into it after the reply, ending the link.
using System;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// One Servlink request and its reply. The reply is read on the connection's synchronization
    /// context and then reported to the finished delegate.
    /// </summary>
    public abstract class Request : IMessageExchange
    {
        public delegate void FinishedDelegate(Request request);

        public enum Directives : byte
        {
            ReadValue = 0x01,
            WriteValue = 0x02,
            ReadMultipleValues = 0x03,
            ReadArray = 0x04,
            WriteArray = 0x05,
            GetValueHandle = 0x06,
            ReadBytes = 0x07,
            GetApplicationId = 0x08,
            LogIn = 0x09,
            Shutdown = 0x20,
            ProgrammingLogIn = 0x21,
            GetProgrammingSeed = 0x22,
            BeginProgramming = 0x23,
            ProgramData = 0x24,
            EndProgramming = 0x25
        }

        public enum ResultCodes : byte
        {
            Success = 0,
            NotSupported = 1,
            SecurityLockout = 2,
            InvalidHandle = 3,
            ReadOnly = 4,
            InvalidValue = 5,
            Failed = 6
        }

        /// <summary>Bytes of a reply before its arguments: the directive and the result.</summary>
        public const int ReplyHeaderByteCount = 2;

        private readonly FinishedDelegate _finished;

        protected Request(Directives directive, FinishedDelegate finished)
        {
            Directive = directive;
            _finished = finished;
            ResultCode = ResultCodes.Failed;
        }

        public Directives Directive { get; }

        public ResultCodes ResultCode { get; private set; }

        public bool IsFinished { get; private set; }

        public bool Aborted { get; private set; }

        public bool DidSucceed => IsFinished && ResultCode == ResultCodes.Success;

        public bool IsSupported => ResultCode != ResultCodes.NotSupported;

        public bool IsSecurityLockout => ResultCode == ResultCodes.SecurityLockout;

        public void Abort()
        {
            Aborted = true;
        }

        public void WriteRequestTo(DataStream dataStream)
        {
            dataStream.WriteUInt8((byte)Directive);
            WriteArguments(dataStream);
        }

        /// <summary>A reply to another directive, or one too short for its arguments, counts as Failed.</summary>
        public void ReadReplyFrom(DataStream dataStream)
        {
            try
            {
                var directive = (Directives)dataStream.ReadUInt8();
                ResultCode = (ResultCodes)dataStream.ReadUInt8();
                if (directive != Directive)
                {
                    Trace.WriteLine("Reply to " + directive + " received for " + Directive, "Servlink");
                    ResultCode = ResultCodes.Failed;
                }
                else if (ResultCode == ResultCodes.Success)
                {
                    ReadReplyArguments(dataStream);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(Directive + " reply could not be read: " + e.Message, "Servlink");
                ResultCode = ResultCodes.Failed;
            }
            IsFinished = true;
            _finished?.Invoke(this);
        }

        protected virtual void WriteArguments(DataStream dataStream)
        {
        }

        protected virtual void ReadReplyArguments(DataStream dataStream)
        {
        }

        public override string ToString()
        {
            return Directive + (IsFinished ? " " + ResultCode : string.Empty);
        }
    }
}
