/*
 * Binds the IXXAT VCI driver functions into delegates once per process and turns nonzero driver
 * results into exceptions. Load creates the single instance under a lock, turning a missing
 * library or one built for another processor into the exceptions callers expect. The constructor
 * resolves every entry point before it calls vciInitialize. Callers then call the public delegate
 * fields directly, pass byte arrays in the layout the class summary describes, and use Check on
 * results that must succeed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Obtanix.Can.Ixxat
{
    /// <summary>
    /// The functions of the IXXAT VCI driver (vcinpl.dll) that the IXXAT channels use, bound
    /// with LoadLibrary/GetProcAddress. Structures are passed as byte arrays in the VCI layout:
    /// VCIDEVICEINFO starts with the 8-byte VCI object id and holds the description (128
    /// characters) at byte 48; VCIDEVICECAPS is a count and 32 controller types (bus type in the
    /// high byte, 1 = CAN); CANMSG is time, identifier, type, flags (DLC in bits 0-3, RTR bit 6,
    /// extended bit 7) and 8 data bytes.
    /// </summary>
    internal sealed class Vci
    {
        /// <summary>
        /// Byte offset in a VCIDEVICEINFO buffer where the 128-character description starts; the
        /// 8-byte object id before it is read at offset 0.
        /// </summary>
        public const int DeviceInfoDescriptionOffset = 48;
        /// <summary>
        /// Size in bytes of one CANMSG structure in the layout described above.
        /// </summary>
        public const int CanMessageSize = 20;
        /// <summary>
        /// Values for the mode byte of canControlInitialize.
        /// </summary>
        public const byte CAN_OPMODE_STANDARD = 0x01;
        public const byte CAN_OPMODE_EXTENDED = 0x02;

        /// <summary>
        /// The delegate types mirror the native signatures: byte[] parameters stand for VCI
        /// structures, and out or ref parameters receive handles or the object id.
        /// </summary>
        public delegate int Initialize();
        public delegate int EnumDeviceOpen(out IntPtr enumeration);
        public delegate int EnumDeviceNext(IntPtr enumeration, byte[] deviceInfo);
        public delegate int Close(IntPtr handle);
        public delegate int DeviceOpen(ref long vciObjectId, out IntPtr device);
        public delegate int DeviceGetCaps(IntPtr device, byte[] caps);
        public delegate int ControlOpen(IntPtr device, uint canNumber, out IntPtr control);
        public delegate int ControlInitialize(IntPtr control, byte mode, byte btr0, byte btr1);
        public delegate int ControlDetectBitrate(IntPtr control, ushort timeoutMilliseconds, uint count, byte[] btr0, byte[] btr1, out int index);
        public delegate int ControlSetAccFilter(IntPtr control, bool extended, uint code, uint mask);
        public delegate int Enable(IntPtr handle, bool enable);
        public delegate int ChannelOpen(IntPtr device, uint canNumber, bool exclusive, out IntPtr channel);
        public delegate int ChannelInitialize(IntPtr channel, ushort rxFifoSize, ushort rxThreshold, ushort txFifoSize, ushort txThreshold);
        public delegate int ChannelMessage(IntPtr channel, uint timeoutMilliseconds, byte[] message);

        /// <summary>
        /// The one initialized instance, set only after the constructor, including vciInitialize,
        /// has succeeded; it is guarded by the lock in Load.
        /// </summary>
        static Vci _loaded;

        /// <summary>
        /// Resolves every entry point before the first call, then initializes the driver; if
        /// vciInitialize fails, Check throws, Load leaves _loaded null, and the next Load starts
        /// over.
        /// </summary>
        Vci(WinLibraryHandle library)
        {
            vciInitialize = library.GetFunction<Initialize>("vciInitialize");
            vciEnumDeviceOpen = library.GetFunction<EnumDeviceOpen>("vciEnumDeviceOpen");
            vciEnumDeviceNext = library.GetFunction<EnumDeviceNext>("vciEnumDeviceNext");
            vciEnumDeviceClose = library.GetFunction<Close>("vciEnumDeviceClose");
            vciDeviceOpen = library.GetFunction<DeviceOpen>("vciDeviceOpen");
            vciDeviceGetCaps = library.GetFunction<DeviceGetCaps>("vciDeviceGetCaps");
            vciDeviceClose = library.GetFunction<Close>("vciDeviceClose");
            canControlOpen = library.GetFunction<ControlOpen>("canControlOpen");
            canControlInitialize = library.GetFunction<ControlInitialize>("canControlInitialize");
            canControlDetectBitrate = library.GetFunction<ControlDetectBitrate>("canControlDetectBitrate");
            canControlSetAccFilter = library.GetFunction<ControlSetAccFilter>("canControlSetAccFilter");
            canControlStart = library.GetFunction<Enable>("canControlStart");
            canControlClose = library.GetFunction<Close>("canControlClose");
            canChannelOpen = library.GetFunction<ChannelOpen>("canChannelOpen");
            canChannelInitialize = library.GetFunction<ChannelInitialize>("canChannelInitialize");
            canChannelActivate = library.GetFunction<Enable>("canChannelActivate");
            canChannelReadMessage = library.GetFunction<ChannelMessage>("canChannelReadMessage");
            canChannelSendMessage = library.GetFunction<ChannelMessage>("canChannelSendMessage");
            canChannelClose = library.GetFunction<Close>("canChannelClose");
            Check(vciInitialize(), "vciInitialize");
        }

        public readonly Initialize vciInitialize;
        public readonly EnumDeviceOpen vciEnumDeviceOpen;
        public readonly EnumDeviceNext vciEnumDeviceNext;
        public readonly Close vciEnumDeviceClose;
        public readonly DeviceOpen vciDeviceOpen;
        public readonly DeviceGetCaps vciDeviceGetCaps;
        public readonly Close vciDeviceClose;
        public readonly ControlOpen canControlOpen;
        public readonly ControlInitialize canControlInitialize;
        public readonly ControlDetectBitrate canControlDetectBitrate;
        public readonly ControlSetAccFilter canControlSetAccFilter;
        public readonly Enable canControlStart;
        public readonly Close canControlClose;
        public readonly ChannelOpen canChannelOpen;
        public readonly ChannelInitialize canChannelInitialize;
        public readonly Enable canChannelActivate;
        public readonly ChannelMessage canChannelReadMessage;
        public readonly ChannelMessage canChannelSendMessage;
        public readonly Close canChannelClose;

        /// <summary>The driver, loaded once.</summary>
        /// <exception cref="FileNotFoundException">The driver is not installed (or this is not Windows).</exception>
        /// <exception cref="BadImageFormatException">The installed driver is for another processor.</exception>
        public static Vci Load()
        {
            // The lock makes concurrent first calls load and initialize the driver only once;
            // later calls return the cached instance.
            lock (typeof(Vci))
            {
                if (_loaded != null)
                    return _loaded;
                WinLibraryHandle library;
                try
                {
                    library = WinLibraryHandle.LoadLibrary("vcinpl.dll");
                }
                catch (DllNotFoundException e) // No kernel32: not Windows
                {
                    // LoadLibrary itself could not be reached, so the driver is reported as
                    // absent, the same as a missing file.
                    throw new FileNotFoundException("vcinpl.dll", e);
                }
                if (library.IsInvalid)
                {
                    // Win32 error 193 is the loader's bad-executable-format result, which here
                    // means the DLL was built for another processor; any other failure counts as
                    // not installed.
                    const int ERROR_BAD_EXE_FORMAT = 193;
                    if (Marshal.GetLastWin32Error() == ERROR_BAD_EXE_FORMAT)
                        throw new BadImageFormatException("vcinpl.dll");
                    throw new FileNotFoundException("vcinpl.dll");
                }
                _loaded = new Vci(library);
                return _loaded;
            }
        }

        /// <exception cref="Exception">The result is an error (VCI results are HRESULTs).</exception>
        public static void Check(int result, string function)
        {
            // Any nonzero result is an error, including positive ones; the message shows the value
            // as 8 hex digits, so -1 appears as 0xFFFFFFFF.
            if (result != 0)
                throw new Exception(string.Format("{0} failed (0x{1:X8}).", function, result));
        }
    }
}
