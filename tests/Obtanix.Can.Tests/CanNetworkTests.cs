using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using LoopbackCan;
using Obtanix.DataAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obtanix.Can.Tests
{
    public class CanNetworkTests : IDisposable
    {
        sealed class PropertiesStore : INetworkPropertiesStore
        {
            public readonly Dictionary<string, INetworkProperties> Saved = new Dictionary<string, INetworkProperties>();

            public event Action NetworkPropertiesChanged;

            public string GetLastUsedNetworkName() => string.Empty;

            public string GetLastUsedCanNetworkName() => string.Empty;

            public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
                => Saved.TryGetValue(networkName, out var properties) ? properties : defaultProperties;

            public void SaveNetworkProperties(string networkName, INetworkProperties properties) => Saved[networkName] = properties;
        }

        /// <summary>Runs posted work on the test thread while it waits.</summary>
        sealed class PumpContext : SynchronizationContext
        {
            readonly Queue<Action> _queue = new Queue<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_queue)
                    _queue.Enqueue(() => d(state));
            }

            public bool PumpUntil(Func<bool> condition)
            {
                var end = DateTime.Now.AddSeconds(30);
                while (!condition() && DateTime.Now < end)
                {
                    Action next = null;
                    lock (_queue)
                        if (_queue.Count > 0) next = _queue.Dequeue();
                    if (next != null) next(); else Thread.Sleep(2);
                }
                return condition();
            }
        }

        readonly PumpContext _context = new PumpContext();
        readonly PropertiesStore _store = new PropertiesStore();
        readonly LoopbackCanChannelBuilder _builder = LoopbackCanChannelBuilder.Register(new LoopbackBus(), "tests");

        public CanNetworkTests()
        {
            SynchronizationContextProvider.Singleton.Context = _context;
        }

        public void Dispose()
        {
            _builder.Unregister();
        }

        CanNetwork CreateNetwork(params ICanApplicationProtocolFactory[] factories)
        {
            return (CanNetwork)CanNetwork.CreateNetworks(_store, factories, false).Single(n => n.ToString() == "Loopback - tests");
        }

        [Fact]
        public void ConnectReportsTheDeviceFailedWhenNoFactoryTakesTheSelectedProtocol()
        {
            var network = CreateNetwork(new CanOpen.ApplicationProtocolFactory());
            var properties = (CanNetwork.NetworkProperties)network.Properties;
            properties.CurrentProtocol = properties.Protocols.OfType<XcpProtocolProperties>().Single();
            string failed = null;
            bool disconnected = false;
            network.Disconnected += n => disconnected = true;

            network.Connect(false, device => failed = device);

            Assert.True(_context.PumpUntil(() => failed != null));
            Assert.Equal("CAN device", failed);
            Assert.True(disconnected);
            Assert.True(network.CanConnect);
        }

        [Fact]
        public void KeepsEachAdaptersSettingsInTheStoreAcrossARestart()
        {
            var properties = (CanNetwork.NetworkProperties)CreateNetwork().Properties;
            properties.CurrentBaudRate = BaudRateMode.Baud_250KBit;
            properties.IsCanFd = true;
            var xcp = properties.Protocols.OfType<XcpProtocolProperties>().Single();
            xcp.DeviceId = new XcpProtocolProperties.DeviceIdentifier(new CanIdentifier(false, 0x7E0), new CanIdentifier(true, 0x18DAF100));
            properties.CurrentProtocol = xcp;

            // The store keeps them as the application does, with the binary formatter.
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, _store.Saved["Loopback - tests"]);
            stream.Position = 0;
            _store.Saved["Loopback - tests"] = (INetworkProperties)new BinaryFormatter().Deserialize(stream);
            var restored = (CanNetwork.NetworkProperties)CreateNetwork().Properties;

            Assert.Equal(BaudRateMode.Baud_250KBit, restored.CurrentBaudRate);
            Assert.True(restored.IsCanFd);
            Assert.True(restored.SupportsCanFd);
            var restoredXcp = Assert.IsType<XcpProtocolProperties>(restored.CurrentProtocol);
            Assert.Equal(xcp.DeviceId, restoredXcp.DeviceId);
            Assert.True(restored.AreValid);
            Assert.IsType<CanOpenProtocolProperties>(restored.Protocols[0]);
        }
    }
}
