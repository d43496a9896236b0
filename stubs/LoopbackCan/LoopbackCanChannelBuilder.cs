// Stand-in for a CAN adapter channel builder (part of the loopback CAN adapter stand-in): lists one
// channel on a loopback bus; Register makes CanNetwork.CreateNetworks offer it beside the vendor adapters.
using System;
using Obtanix.Can;

namespace LoopbackCan
{
    public sealed class LoopbackCanChannelBuilder : ICanChannelBuilder
    {
        readonly LoopbackBus _bus;

        public LoopbackCanChannelBuilder(LoopbackBus bus, string name)
        {
            _bus = bus;
            CanChannelIdentifier = "Loopback - " + name;
        }

        /// <summary>A builder on the bus, listed by CanNetwork.CreateNetworks until Unregister.</summary>
        public static LoopbackCanChannelBuilder Register(LoopbackBus bus, string name)
        {
            var builder = new LoopbackCanChannelBuilder(bus, name);
            RegisteredCanChannelBuilders.Add(builder);
            return builder;
        }

        public void Unregister()
        {
            RegisteredCanChannelBuilders.Remove(this);
        }

        public string CanChannelIdentifier { get; }

        public bool SupportsCanFd
        {
            get { return true; }
        }

        public ICanChannel CreateChannel(ICanApplicationProtocolFactory applicationProtocolFactory, CanNetwork.NetworkProperties properties, Action<string> connectFailed)
        {
            var channel = new LoopbackCanChannel(_bus, CanChannelIdentifier, properties.IsCanFd, applicationProtocolFactory);
            applicationProtocolFactory.ConfigureMessageFilter(channel);
            return channel;
        }
    }
}
