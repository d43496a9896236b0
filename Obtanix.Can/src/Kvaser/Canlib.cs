/*
 * Binds Kvaser CANlib functions into delegates for one process-wide instance and turns negative
 * CANlib statuses into exceptions that carry the library's error text. Load creates the instance
 * under a lock and returns null where the DLL cannot be loaded, so callers can treat Kvaser as
 * absent. Load can also run library initialization again to pick up new adapters. The constructor
 * resolves the entry points and initializes CANlib before anything else is called; channel and
 * builder code then call the public delegate fields and pass their statuses to Check.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Obtanix.Can.Kvaser
{
    /// <summary>
    /// The functions of Kvaser CANlib (canlib32.dll) that the Kvaser channels use, bound with
    /// LoadLibrary/GetProcAddress. Load returns null where the library is not installed, and off
    /// Windows, where kernel32 is missing.
    /// </summary>
    internal sealed class Canlib
    {
        /// <summary>
        /// Statuses below canOK are errors; zero and positive values, such as channel handles, are
        /// results.
        /// </summary>
        public const int canOK = 0;
        public const int canERR_NOMSG = -2;
        public const int canOPEN_ACCEPT_VIRTUAL = 0x0020;
        public const int canOPEN_CAN_FD = 0x0400;
        public const int canCHANNELDATA_CHANNEL_CAP = 1;
        public const int canCHANNELDATA_CHANNEL_NAME = 13;
        public const int canCHANNEL_CAP_CAN_FD = 0x00080000;
        /// <summary>
        /// Bits of the flag words used by canWrite and canReadWait; canFDMSG_FDF and canFDMSG_BRS
        /// mark an FD frame and its bit rate switch.
        /// </summary>
        public const int canMSG_RTR = 0x0001;
        public const int canMSG_STD = 0x0002;
        public const int canMSG_EXT = 0x0004;
        public const int canMSG_ERROR_FRAME = 0x0020;
        public const int canFDMSG_FDF = 0x010000;
        public const int canFDMSG_BRS = 0x020000;
        /// <summary>
        /// Output control modes: silent listens without driving the bus, normal takes part in it.
        /// </summary>
        public const int canDRIVER_SILENT = 1;
        public const int canDRIVER_NORMAL = 4;
        public const int canIOCTL_FLUSH_RX_BUFFER = 10;

        public delegate void InitializeLibrary();
        public delegate int UnloadLibrary();
        public delegate int GetNumberOfChannels(out int channelCount);
        public delegate int GetChannelData(int channel, int item, byte[] buffer, UIntPtr bufferSize);
        public delegate int OpenChannel(int channel, int flags);
        public delegate int SetBusParams(int handle, int freq, uint tseg1, uint tseg2, uint sjw, uint noSamp, uint syncMode);
        public delegate int SetBusParamsFd(int handle, int freqBrs, uint tseg1Brs, uint tseg2Brs, uint sjwBrs);
        public delegate int SetBusOutputControl(int handle, uint driverType);
        public delegate int Handle(int handle);
        public delegate int Write(int handle, int id, byte[] msg, uint dlc, uint flag);
        public delegate int ReadWait(int handle, out int id, byte[] msg, out uint dlc, out uint flag, out uint time, uint timeout);
        public delegate int IoCtl(int handle, uint function, IntPtr buffer, uint bufferLength);
        public delegate int GetErrorText(int status, StringBuilder text, uint length);

        static Canlib _loaded;

        /// <summary>
        /// Kept for as long as the instance lives, since every delegate points into this library.
        /// </summary>
        readonly Win32LibraryHandle _library;

        Canlib(Win32LibraryHandle library)
        {
            _library = library;
            canInitializeLibrary = library.GetFunction<InitializeLibrary>("canInitializeLibrary");
            canUnloadLibrary = library.GetFunction<UnloadLibrary>("canUnloadLibrary");
            canGetNumberOfChannels = library.GetFunction<GetNumberOfChannels>("canGetNumberOfChannels");
            canGetChannelData = library.GetFunction<GetChannelData>("canGetChannelData");
            canOpenChannel = library.GetFunction<OpenChannel>("canOpenChannel");
            canSetBusParams = library.GetFunction<SetBusParams>("canSetBusParams");
            // Bound with FindFunction, unlike every other entry point here, which uses
            // GetFunction.
            canSetBusParamsFd = library.FindFunction<SetBusParamsFd>("canSetBusParamsFd");
            canSetBusOutputControl = library.GetFunction<SetBusOutputControl>("canSetBusOutputControl");
            canBusOn = library.GetFunction<Handle>("canBusOn");
            canBusOff = library.GetFunction<Handle>("canBusOff");
            canClose = library.GetFunction<Handle>("canClose");
            canWrite = library.GetFunction<Write>("canWrite");
            canReadWait = library.GetFunction<ReadWait>("canReadWait");
            canIoCtl = library.GetFunction<IoCtl>("canIoCtl");
            canGetErrorText = library.GetFunction<GetErrorText>("canGetErrorText");
            // CANlib is initialized before any channel call; this runs once per successful load.
            canInitializeLibrary();
        }

        public readonly InitializeLibrary canInitializeLibrary;
        public readonly UnloadLibrary canUnloadLibrary;
        public readonly GetNumberOfChannels canGetNumberOfChannels;
        public readonly GetChannelData canGetChannelData;
        public readonly OpenChannel canOpenChannel;
        public readonly SetBusParams canSetBusParams;
        public readonly SetBusParamsFd canSetBusParamsFd;
        public readonly SetBusOutputControl canSetBusOutputControl;
        public readonly Handle canBusOn;
        public readonly Handle canBusOff;
        public readonly Handle canClose;
        public readonly Write canWrite;
        public readonly ReadWait canReadWait;
        public readonly IoCtl canIoCtl;
        public readonly GetErrorText canGetErrorText;

        /// <summary>
        /// The library, loaded once. With refresh, CANlib is initialized again so that adapters
        /// plugged in since the last call are listed.
        /// </summary>
        public static Canlib Load(bool refresh)
        {
            lock (typeof(Canlib))
            {
                if (_loaded != null)
                {
                    // Unloading and then initializing makes CANlib build its channel list again;
                    // the same instance, DLL handle and delegates are kept.
                    if (refresh)
                    {
                        _loaded.canUnloadLibrary();
                        _loaded.canInitializeLibrary();
                    }
                    return _loaded;
                }
                Win32LibraryHandle library;
                try
                {
                    library = Win32LibraryHandle.LoadLibrary("canlib32.dll");
                }
                catch (DllNotFoundException) // No kernel32: not Windows
                {
                    // Returning null instead of throwing lets the builders report zero Kvaser
                    // channels.
                    return null;
                }
                // A failed load, such as an absent DLL or one for another processor, also returns
                // null and leaves _loaded unset, so a later call tries again.
                if (library.IsInvalid)
                    return null;
                _loaded = new Canlib(library);
                return _loaded;
            }
        }

        public string ErrorText(int status)
        {
            // Room for 256 characters; the capacity is passed as the length, so the text written
            // is bounded by it.
            var text = new StringBuilder(256);
            canGetErrorText(status, text, (uint)text.Capacity);
            return text.ToString();
        }

        /// <exception cref="Exception">The status is an error.</exception>
        public void Check(int status, string function)
        {
            // Only negative statuses throw; the message joins the function name, CANlib's text and
            // the number, for example "canBusOn failed: <text> (-1)".
            if (status < canOK)
                throw new Exception(function + " failed: " + ErrorText(status) + " (" + status + ")");
        }
    }
}
