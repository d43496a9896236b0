/*
 * Lists Kvaser CANlib channels as channel builders and creates KvaserCanChannel instances from
 * them. CreateChannelBuilders loads CANlib (optionally initializing it again), reads each
 * channel's name and capability word, and records whether the channel supports CAN FD.
 * CreateChannel combines that flag with the network's FD setting and lets the protocol factory
 * configure the message filter.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Obtanix.Can.Kvaser
{
    /// <summary>
    /// One channel of a Kvaser adapter, as CANlib lists it (virtual channels included).
    /// </summary>
    internal sealed class KvaserCanChannelBuilder : ICanChannelBuilder
    {
        readonly Canlib _canlib;
        readonly int _channel;

        KvaserCanChannelBuilder(Canlib canlib, int channel, string name, bool supportsCanFd)
        {
            _canlib = canlib;
            _channel = channel;
            CanChannelIdentifier = "Kvaser - " + name;
            SupportsCanFd = supportsCanFd;
        }

        /// <summary>
        /// One builder per CANlib channel; none where CANlib is not installed. With
        /// allowRefresh, CANlib looks for adapters again.
        /// </summary>
        public static ICanChannelBuilder[] CreateChannelBuilders(bool allowRefresh)
        {
            var builders = new List<ICanChannelBuilder>();
            var canlib = Canlib.Load(allowRefresh);
            // Without CANlib, the result is an empty list, not an error.
            if (canlib == null)
                return builders.ToArray();

            int channelCount;
            // A failing CANlib call throws, which ends the whole listing.
            canlib.Check(canlib.canGetNumberOfChannels(out channelCount), "canGetNumberOfChannels");
            for (int channel = 0; channel < channelCount; channel++)
            {
                var data = new byte[256];
                canlib.Check(canlib.canGetChannelData(channel, Canlib.canCHANNELDATA_CHANNEL_NAME, data, (UIntPtr)data.Length), "canGetChannelData");
                // Each buffer is new and zero-filled, so only NULs follow the name, and trimming
                // them leaves just the name.
                string name = Encoding.ASCII.GetString(data).TrimEnd('\0');
                // The same buffer is reused for the 4-byte capability word, which overwrites the
                // start of the name.
                canlib.Check(canlib.canGetChannelData(channel, Canlib.canCHANNELDATA_CHANNEL_CAP, data, (UIntPtr)4), "canGetChannelData");
                bool supportsCanFd = (BitConverter.ToInt32(data, 0) & Canlib.canCHANNEL_CAP_CAN_FD) != 0;
                builders.Add(new KvaserCanChannelBuilder(canlib, channel, name, supportsCanFd));
            }
            return builders.ToArray();
        }

        public string CanChannelIdentifier { get; }

        public bool SupportsCanFd { get; }

        public ICanChannel CreateChannel(ICanApplicationProtocolFactory applicationProtocolFactory, CanNetwork.NetworkProperties properties, Action<string> connectFailed)
        {
            // FD is used only when the channel supports it and the network also asks for it.
            var channel = new KvaserCanChannel(_canlib, _channel, CanChannelIdentifier, SupportsCanFd && properties.IsCanFd, properties, applicationProtocolFactory);
            applicationProtocolFactory.ConfigureMessageFilter(channel);
            return channel;
        }
    }
}
