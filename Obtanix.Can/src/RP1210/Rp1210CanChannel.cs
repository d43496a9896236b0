/*
 * Connects to a CAN client of an RP1210 driver DLL named by the caller, sends frames in the RP1210
 * byte layout and polls received frames on a background thread. The constructor loads the DLL and
 * binds the entry points it keeps. It then connects with a "CAN:Baud=" protocol string and tells
 * the driver to pass all frames, so frames are selected only by _filter. Receive decodes each
 * record and passes the admitted frames to the base class; Dispose stops the loop, waits for it,
 * disconnects and then frees the library.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Obtanix.Can.RP1210
{
    /// <summary>
    /// A client connection of an RP1210 driver on the CAN protocol ("CAN:Baud=..."), with a
    /// thread that polls the received frames. Frames are sent and read in the RP1210 CAN layout:
    /// [timestamp, 4 bytes, on reads only][type: 0 standard, 1 extended][identifier, 2 or 4 bytes,
    /// most significant first][data].
    /// </summary>
    internal sealed class Rp1210CanChannel : CanChannel
    {
        /// <summary>
        /// The protocol string is marshalled as an ANSI (LPStr) string.
        /// </summary>
        delegate short ClientConnect(IntPtr window, short deviceId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string protocol,
            int txBufferSize, int rxBufferSize, short isAppPacketizing);
        delegate short ClientDisconnect(short clientId);
        delegate short SendMessage(short clientId, byte[] message, short messageSize, short notifyStatusOnTx, short blockOnSend);
        delegate short ReadMessage(short clientId, byte[] message, short bufferSize, short blockOnRead);
        delegate short SendCommand(short command, short clientId, byte[] clientCommand, short messageSize);
        delegate short GetErrorMsg(short errorCode, StringBuilder message);

        /// <summary>
        /// Command number sent through RP1210_SendCommand to open all of the driver's filters.
        /// </summary>
        const short SetAllFiltersStatesToPass = 3;

        /// <summary>
        /// The text that follows "CAN:Baud=" in the protocol string; for example, Baud_500KBit
        /// connects with "CAN:Baud=500", and auto detection passes "Auto".
        /// </summary>
        static readonly Dictionary<BaudRateMode, string> BaudRates = new Dictionary<BaudRateMode, string>
        {
            { BaudRateMode.AutoDetection, "Auto" }, { BaudRateMode.Baud_1MBit, "1000" }, { BaudRateMode.Baud_800KBit, "800" },
            { BaudRateMode.Baud_500KBit, "500" }, { BaudRateMode.Baud_250KBit, "250" }, { BaudRateMode.Baud_125KBit, "125" },
            { BaudRateMode.Baud_100KBit, "100" }, { BaudRateMode.Baud_50KBit, "50" }, { BaudRateMode.Baud_20KBit, "20" },
            { BaudRateMode.Baud_10KBit, "10" },
        };

        readonly Win32LibraryHandle _library;
        readonly ClientDisconnect _disconnect;
        readonly SendMessage _send;
        readonly ReadMessage _read;
        readonly GetErrorMsg _getErrorMsg;
        /// <summary>
        /// Client id from RP1210_ClientConnect, used by every later call.
        /// </summary>
        readonly short _clientId;
        readonly string _identifier;
        readonly ReceiveFilter _filter = new ReceiveFilter();
        readonly Thread _receiveThread;
        volatile bool _stopping;

        public Rp1210CanChannel(string implementation, short deviceId, string identifier, BaudRateMode baudRate, ICanApplicationProtocolFactory applicationProtocolFactory)
            : base(8, applicationProtocolFactory)
        {
            _identifier = identifier;
            _library = Win32LibraryHandle.LoadLibrary(implementation + ".dll");
            if (_library.IsInvalid)
                throw new Exception("The RP1210 driver " + implementation + ".dll could not be loaded.");
            _disconnect = _library.GetFunction<ClientDisconnect>("RP1210_ClientDisconnect");
            _send = _library.GetFunction<SendMessage>("RP1210_SendMessage");
            _read = _library.GetFunction<ReadMessage>("RP1210_ReadMessage");
            _getErrorMsg = _library.GetFunction<GetErrorMsg>("RP1210_GetErrorMsg");
            // The result is either a client id or an error code, so it goes through Check before
            // it is used.
            _clientId = _library.GetFunction<ClientConnect>("RP1210_ClientConnect")(IntPtr.Zero, deviceId, "CAN:Baud=" + BaudRates[baudRate], 0, 0, 0);
            Check(_clientId, "RP1210_ClientConnect");
            // The driver lets all frames through; selecting by identifier is done by
            // ReceiveFilterAllow and by _filter in Receive.
            Check(_library.GetFunction<SendCommand>("RP1210_SendCommand")(SetAllFiltersStatesToPass, _clientId, new byte[0], 0), "RP1210_SendCommand");
            _receiveThread = new Thread(Receive) { IsBackground = true, Name = identifier };
            _receiveThread.Start();
        }

        /// <summary>Return codes of 128 and above are errors.</summary>
        void Check(short code, string function)
        {
            // Negative codes count as errors too, and Math.Abs turns -130, for example, into 130
            // for the error text lookup.
            if (code >= 128 || code < 0)
                throw new Exception(function + " failed: " + ErrorText(Math.Abs(code)));
        }

        string ErrorText(int code)
        {
            // Room for 80 characters of the driver's message; the code is appended in parentheses.
            var text = new StringBuilder(80);
            _getErrorMsg((short)code, text);
            return text + " (" + code + ")";
        }

        public override string Identifier
        {
            get { return _identifier; }
        }

        public override void Send(CanIdentifier identifier, byte[] data)
        {
            CheckDisposed();
            // The identifier is written most significant byte first, after the type byte: standard
            // 0x123 gives 00 01 23, and extended 0x18FEF100 gives 01 18 FE F1 00, followed by the
            // data.
            int idSize = identifier.IsExtended ? 4 : 2;
            var message = new byte[1 + idSize + data.Length];
            message[0] = (byte)(identifier.IsExtended ? 1 : 0);
            for (int i = 0; i < idSize; i++)
                message[idSize - i] = (byte)(identifier.Value >> (8 * i));
            Array.Copy(data, 0, message, 1 + idSize, data.Length);
            // notifyStatusOnTx is 0 and blockOnSend is 1; any nonzero result is treated as an
            // error.
            short result = _send(_clientId, message, (short)message.Length, 0, 1);
            if (result != 0)
                throw new Exception("RP1210_SendMessage failed: " + ErrorText(result));
        }

        public override void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended)
        {
            _filter.Allow(idPattern, mask, isExtended);
        }

        public override void Clear()
        {
            var buffer = new byte[32];
            // Reads without blocking until nothing is returned (0) or an error occurs (negative),
            // discarding whatever was queued.
            while (_read(_clientId, buffer, (short)buffer.Length, 0) > 0)
            {
            }
        }

        void Receive()
        {
            // 32 bytes covers the largest record: 4 timestamp, 1 type, 4 identifier and 8 data
            // bytes, 17 in all.
            var buffer = new byte[32];
            while (!_stopping)
            {
                short length = _read(_clientId, buffer, (short)buffer.Length, 0);
                if (length == 0)
                {
                    // When nothing is queued, a 1 ms sleep keeps the non-blocking poll from
                    // spinning.
                    Thread.Sleep(1);
                    continue;
                }
                // A negative length is an error code; the thread ends, and it reports the error
                // only when the channel is not stopping.
                if (length < 0)
                {
                    if (!_stopping)
                        SignalUnrecoverableError(ErrorText(-length));
                    return;
                }
                // The offsets skip the 4-byte timestamp: the type is at 4 and the identifier
                // starts at 5.
                bool isExtended = buffer[4] == 1;
                int idSize = isExtended ? 4 : 2;
                uint id = 0;
                for (int i = 0; i < idSize; i++)
                    id = (id << 8) | buffer[5 + i];
                var identifier = new CanIdentifier(isExtended, id);
                if (!_filter.Admits(identifier))
                    continue;
                // The data is whatever remains: a 15-byte standard record gives 15 - 5 - 2 = 8
                // bytes, and a shorter record gives 0 instead of a negative size.
                var data = new byte[Math.Max(0, length - 5 - idSize)];
                Array.Copy(buffer, 5 + idSize, data, 0, data.Length);
                OnMessageReceived(new ReceivedFrameInfo(identifier, data, DateTime.Now));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Join comes before disconnecting so that Receive has stopped calling _read; the
            // library is freed last because _disconnect lives in it.
            _stopping = true;
            if (disposing)
                _receiveThread.Join();
            _disconnect(_clientId);
            _library.Dispose();
            base.Dispose(disposing);
        }
    }
}
