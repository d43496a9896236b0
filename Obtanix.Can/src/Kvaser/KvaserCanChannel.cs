/*
 * Opens a CANlib channel, sets its bit rates from the network properties and then reads frames on
 * a background thread, passing the admitted ones to the base class. The constructor opens the
 * handle, calls SetBitRates (closing the handle if that throws) and starts Receive only after the
 * bus is on. With auto detection, SetBitRates tries each table rate in silent mode and keeps the
 * first one at which a valid frame arrives. Dispose stops the loop through _stopping, waits for
 * the thread, then takes the bus off and closes the handle.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Obtanix.Can.Kvaser
{
    /// <summary>
    /// A CANlib channel on the bus at the network's bit rates, with a thread that raises the
    /// received frames. Auto detection listens silently at each rate until a frame arrives.
    /// </summary>
    internal sealed class KvaserCanChannel : CanChannel
    {
        // Predefined CANlib bit rates (canBITRATE_*, canFD_BITRATE_*); other rates as frequency and segments.
        static readonly Dictionary<BaudRateMode, int[]> ClassicRates = new Dictionary<BaudRateMode, int[]>
        {
            { BaudRateMode.Baud_1MBit, new[] { -1 } }, { BaudRateMode.Baud_800KBit, new[] { 800000, 7, 2, 1 } },
            { BaudRateMode.Baud_500KBit, new[] { -2 } }, { BaudRateMode.Baud_250KBit, new[] { -3 } },
            { BaudRateMode.Baud_125KBit, new[] { -4 } }, { BaudRateMode.Baud_100KBit, new[] { -5 } },
            { BaudRateMode.Baud_50KBit, new[] { -7 } }, { BaudRateMode.Baud_20KBit, new[] { 20000, 11, 4, 1 } },
            { BaudRateMode.Baud_10KBit, new[] { -9 } },
        };
        /// <summary>
        /// Each entry is either one negative predefined constant or {frequency, tseg1, tseg2, sjw}.
        /// For example, 250000, 63, 16, 16 gives 1+63+16 = 80 time quanta per bit, with the sample
        /// point after 64 of them, which is 80%.
        /// </summary>
        static readonly Dictionary<ArbitrationBaudRateMode, int[]> ArbitrationRates = new Dictionary<ArbitrationBaudRateMode, int[]>
        {
            { ArbitrationBaudRateMode.Baud_1MBit, new[] { -1001 } }, { ArbitrationBaudRateMode.Baud_500KBit, new[] { -1000 } },
            { ArbitrationBaudRateMode.Baud_250KBit, new[] { 250000, 63, 16, 16 } }, { ArbitrationBaudRateMode.Baud_125KBit, new[] { 125000, 63, 16, 16 } },
        };
        /// <summary>
        /// Data-phase rates for CAN FD in the same layout; 5 Mbit/s uses 1+11+4 = 16 quanta per
        /// bit, with the sample point at 75%.
        /// </summary>
        static readonly Dictionary<DataBaudRateMode, int[]> DataRates = new Dictionary<DataBaudRateMode, int[]>
        {
            { DataBaudRateMode.Baud_1MBit, new[] { -1001 } }, { DataBaudRateMode.Baud_2MBit, new[] { -1002 } },
            { DataBaudRateMode.Baud_4MBit, new[] { -1003 } }, { DataBaudRateMode.Baud_5MBit, new[] { 5000000, 11, 4, 4 } },
            { DataBaudRateMode.Baud_8MBit, new[] { -1004 } },
        };
        /// <summary>
        /// How long each candidate rate listens for a frame during auto detection; trying all nine
        /// classic rates can wait up to 4.5 s in total.
        /// </summary>
        const uint DetectionTimeoutMilliseconds = 500;

        readonly Canlib _canlib;
        readonly int _handle;
        readonly string _identifier;
        readonly bool _isFd;
        readonly ReceiveFilter _filter = new ReceiveFilter();
        readonly Thread _receiveThread;
        /// <summary>
        /// Set by Dispose and checked by Receive between reads; it is volatile so the receive
        /// thread sees the change.
        /// </summary>
        volatile bool _stopping;

        /// <summary>
        /// The base class gets 64 bytes, the CAN FD payload limit, or 8 for classic CAN.
        /// </summary>
        public KvaserCanChannel(Canlib canlib, int channel, string identifier, bool isFd, CanNetwork.NetworkProperties properties,
            ICanApplicationProtocolFactory applicationProtocolFactory)
            : base(isFd ? 64 : 8, applicationProtocolFactory)
        {
            _canlib = canlib;
            _identifier = identifier;
            _isFd = isFd;
            // The call returns either the handle or a negative status, so Check lets any handle
            // through and throws on failure.
            _handle = canlib.canOpenChannel(channel, Canlib.canOPEN_ACCEPT_VIRTUAL | (isFd ? Canlib.canOPEN_CAN_FD : 0));
            canlib.Check(_handle, "canOpenChannel");
            try
            {
                // For FD, the data rate is fixed and only the arbitration rate may be detected; a
                // mode with no table entry makes the lookup throw, and the catch then closes the
                // handle.
                if (isFd)
                    SetBitRates(properties.ArbitrationBaudRate == ArbitrationBaudRateMode.AutoDetection ? ArbitrationRates.Values : new[] { ArbitrationRates[properties.ArbitrationBaudRate] },
                        DataRates[properties.DataBaudRate]);
                else
                    SetBitRates(properties.CurrentBaudRate == BaudRateMode.AutoDetection ? ClassicRates.Values : new[] { ClassicRates[properties.CurrentBaudRate] }, null);
            }
            catch
            {
                canlib.canClose(_handle);
                throw;
            }
            // Runs in the background so it does not keep the process alive, and it is started only
            // after the bus is on.
            _receiveThread = new Thread(Receive) { IsBackground = true, Name = identifier };
            _receiveThread.Start();
        }

        /// <summary>With several candidate rates, the first at which a frame is heard is kept.</summary>
        void SetBitRates(IEnumerable<int[]> rates, int[] dataRate)
        {
            // Copied into a list so that the count can decide between a direct setup and
            // detection.
            var candidates = new List<int[]>(rates);
            foreach (var rate in candidates)
            {
                // Rates change only with the bus off; for each further candidate, this also ends
                // the previous silent listen.
                _canlib.canBusOff(_handle);
                // Segment supplies 0 for predefined constants, which carry no segments; the sample
                // count is 1 and the sync mode is 0.
                _canlib.Check(_canlib.canSetBusParams(_handle, rate[0], Segment(rate, 1), Segment(rate, 2), Segment(rate, 3), 1, 0), "canSetBusParams");
                if (dataRate != null)
                    _canlib.Check(_canlib.canSetBusParamsFd(_handle, dataRate[0], Segment(dataRate, 1), Segment(dataRate, 2), Segment(dataRate, 3)), "canSetBusParamsFd");
                // A single rate is used as given and brought up in normal mode without listening
                // first.
                if (candidates.Count == 1)
                {
                    _canlib.Check(_canlib.canSetBusOutputControl(_handle, Canlib.canDRIVER_NORMAL), "canSetBusOutputControl");
                    _canlib.Check(_canlib.canBusOn(_handle), "canBusOn");
                    return;
                }
                // Silent mode lets the adapter listen at a rate that may be wrong without driving
                // the bus.
                _canlib.Check(_canlib.canSetBusOutputControl(_handle, Canlib.canDRIVER_SILENT), "canSetBusOutputControl");
                _canlib.Check(_canlib.canBusOn(_handle), "canBusOn");
                int id;
                uint dlc, flags, time;
                // A frame that is not an error frame, received within the timeout, confirms the
                // rate; it is read into a throwaway buffer and dropped.
                if (_canlib.canReadWait(_handle, out id, new byte[64], out dlc, out flags, out time, DetectionTimeoutMilliseconds) == Canlib.canOK
                    && (flags & Canlib.canMSG_ERROR_FRAME) == 0)
                {
                    _canlib.canBusOff(_handle);
                    _canlib.Check(_canlib.canSetBusOutputControl(_handle, Canlib.canDRIVER_NORMAL), "canSetBusOutputControl");
                    _canlib.Check(_canlib.canBusOn(_handle), "canBusOn");
                    return;
                }
            }
            // Reached when every candidate timed out or saw only error frames; the constructor's
            // catch then closes the handle.
            throw new Exception("No CAN traffic found at any bit rate on " + _identifier + ".");
        }

        static uint Segment(int[] rate, int index)
        {
            // An index past the end of the array yields 0, so Segment(new[] { -2 }, 1) returns 0.
            return rate.Length > index ? (uint)rate[index] : 0;
        }

        public override string Identifier
        {
            get { return _identifier; }
        }

        public override bool IsFD
        {
            get { return _isFd; }
        }

        public override void Send(CanIdentifier identifier, byte[] data)
        {
            CheckDisposed();
            // On an FD channel, every frame is sent as FD with bit rate switch; the DLC argument
            // is the byte count of the data.
            uint flags = (uint)((identifier.IsExtended ? Canlib.canMSG_EXT : Canlib.canMSG_STD) | (_isFd ? Canlib.canFDMSG_FDF | Canlib.canFDMSG_BRS : 0));
            _canlib.Check(_canlib.canWrite(_handle, (int)identifier.Value, data, (uint)data.Length, flags), "canWrite");
        }

        public override void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended)
        {
            _filter.Allow(idPattern, mask, isExtended);
        }

        public override void Clear()
        {
            _canlib.canIoCtl(_handle, Canlib.canIOCTL_FLUSH_RX_BUFFER, IntPtr.Zero, 0);
        }

        void Receive()
        {
            var buffer = new byte[64];
            while (!_stopping)
            {
                int id;
                uint dlc, flags, time;
                // A 100 ms timeout limits how long the loop runs before it checks _stopping again.
                int status = _canlib.canReadWait(_handle, out id, buffer, out dlc, out flags, out time, 100);
                if (status == Canlib.canERR_NOMSG)
                    continue;
                // Any other negative status ends the thread; it is raised as an unrecoverable
                // error only when the channel is not being disposed.
                if (status < Canlib.canOK)
                {
                    if (!_stopping)
                        SignalUnrecoverableError(_canlib.ErrorText(status));
                    return;
                }
                // Error frames and remote requests are not passed on.
                if ((flags & (Canlib.canMSG_ERROR_FRAME | Canlib.canMSG_RTR)) != 0)
                    continue;
                var identifier = new CanIdentifier((flags & Canlib.canMSG_EXT) != 0, (uint)id);
                if (!_filter.Admits(identifier))
                    continue;
                // The count is capped at the 64-byte buffer, and the bytes are copied out because
                // the buffer is reused on the next read.
                var data = new byte[Math.Min(dlc, (uint)buffer.Length)];
                Array.Copy(buffer, data, data.Length);
                OnMessageReceived(new ReceivedFrameInfo(identifier, data, DateTime.Now));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Set before Join so the loop exits within one read timeout; on the disposing path,
            // the handle is closed only after the thread has ended.
            _stopping = true;
            if (disposing)
                _receiveThread.Join();
            _canlib.canBusOff(_handle);
            _canlib.canClose(_handle);
            base.Dispose(disposing);
        }
    }
}
