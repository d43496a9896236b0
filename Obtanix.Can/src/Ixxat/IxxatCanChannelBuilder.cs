/*
 * Enumerates IXXAT adapters through the VCI driver and makes one channel builder per CAN
 * controller it finds. CreateChannelBuilders loads the shared Vci binding and walks the driver's
 * device list. It opens each device only long enough to read its capabilities, then records the
 * VCI object id and the controller index. CreateChannel later passes these, with the network's
 * classic bit rate, to IxxatCanChannel and lets the protocol factory configure the message filter.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Obtanix.Can.Ixxat
{
    /// <summary>
    /// One CAN controller of an IXXAT adapter, as the VCI driver lists them.
    /// </summary>
    internal sealed class IxxatCanChannelBuilder : ICanChannelBuilder
    {
        /// <summary>
        /// Driver binding from Vci.Load; every builder made by one call holds the same cached
        /// instance.
        /// </summary>
        readonly Vci _vci;
        readonly long _vciObjectId;
        readonly uint _canNumber;

        IxxatCanChannelBuilder(Vci vci, long vciObjectId, uint canNumber, string identifier)
        {
            _vci = vci;
            _vciObjectId = vciObjectId;
            _canNumber = canNumber;
            CanChannelIdentifier = identifier;
        }

        /// <summary>One builder per CAN controller of each adapter.</summary>
        /// <exception cref="System.IO.FileNotFoundException">The VCI driver is not installed.</exception>
        /// <exception cref="BadImageFormatException">The installed driver is for another processor.</exception>
        public static ICanChannelBuilder[] CreateChannelBuilders()
        {
            var vci = Vci.Load();
            var builders = new List<ICanChannelBuilder>();
            IntPtr enumeration;
            Vci.Check(vci.vciEnumDeviceOpen(out enumeration), "vciEnumDeviceOpen");
            try
            {
                var info = new byte[512];
                // A result of zero means a device record was filled in, and any other result ends
                // the walk; the finally closes the enumeration even when a later step throws.
                while (vci.vciEnumDeviceNext(enumeration, info) == 0)
                {
                    long vciObjectId = BitConverter.ToInt64(info, 0);
                    // The description is 128 fixed ASCII bytes, and everything from the first NUL
                    // onward is cut off.
                    string description = Encoding.ASCII.GetString(info, Vci.DeviceInfoDescriptionOffset, 128).Split('\0')[0];
                    IntPtr device;
                    // A device that cannot be opened is skipped instead of failing the whole
                    // listing.
                    if (vci.vciDeviceOpen(ref vciObjectId, out device) != 0)
                        continue;
                    var caps = new byte[2 + 2 * 32];
                    if (vci.vciDeviceGetCaps(device, caps) == 0)
                    {
                        // The count is the first 16-bit word, and each controller type is a 16-bit
                        // word after it, so controller 1's bus-type byte is at index 2 + 2*1 + 1 =
                        // 5. Only bus type 1 (CAN) gets a builder, and names count from 1, so
                        // controller 0 becomes "... CAN 1".
                        for (uint controller = 0; controller < BitConverter.ToUInt16(caps, 0); controller++)
                        {
                            if (caps[2 + 2 * controller + 1] == 1)
                                builders.Add(new IxxatCanChannelBuilder(vci, vciObjectId, controller, "IXXAT - " + description + " CAN " + (controller + 1)));
                        }
                    }
                    // The device is closed whether or not its capabilities were read; builders
                    // keep only the object id, not this handle.
                    vci.vciDeviceClose(device);
                }
            }
            finally
            {
                vci.vciEnumDeviceClose(enumeration);
            }
            return builders.ToArray();
        }

        public string CanChannelIdentifier { get; }

        public bool SupportsCanFd
        {
            get { return false; }
        }

        public ICanChannel CreateChannel(ICanApplicationProtocolFactory applicationProtocolFactory, CanNetwork.NetworkProperties properties, Action<string> connectFailed)
        {
            var channel = new IxxatCanChannel(_vci, _vciObjectId, _canNumber, CanChannelIdentifier, properties.CurrentBaudRate, applicationProtocolFactory);
            applicationProtocolFactory.ConfigureMessageFilter(channel);
            return channel;
        }
    }
}
