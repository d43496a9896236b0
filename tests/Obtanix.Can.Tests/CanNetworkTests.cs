/*
 * Tests the CAN network that CanNetwork.CreateNetworks builds over a loopback channel registered
 * as "tests". One test checks that connecting fails cleanly when no factory handles the chosen
 * protocol. The others check that adapter settings kept in the properties store survive a binary
 * round trip and a JSON save. Each test instance points the process-wide synchronization context
 * at its own PumpContext, which the tests pump to run posted work. The assembly attribute turns
 * off parallel runs because that context is shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using LoopbackCan;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obtanix.Can.Tests
{
    public class CanNetworkTests : IDisposable
    {
        readonly PumpContext _context = new PumpContext();
        /// <summary>
        /// Receives the network's settings keyed by network name; the restart test reads and
        /// replaces its entry directly.
        /// </summary>
        readonly MemoryPropertiesStore _store = new MemoryPropertiesStore();
        /// <summary>
        /// The channel name "tests" is what gives the network its name "Loopback - tests", which
        /// CreateNetwork and the store key rely on.
        /// </summary>
        readonly LoopbackCanChannelBuilder _builder = LoopbackCanChannelBuilder.Register(new LoopbackBus(), "tests");

        public CanNetworkTests()
        {
            // Callbacks from the network are posted to this context and only run when a test pumps
            // it.
            SynchronizationContextProvider.Singleton.Context = _context;
        }

        public void Dispose()
        {
            // Removes the loopback channel so that it does not outlive this test instance.
            _builder.Unregister();
        }

        CanNetwork CreateNetwork(params ICanApplicationProtocolFactory[] factories)
        {
            // Single throws unless exactly one of the created networks carries the loopback
            // channel's name, so a leftover registration from another test would fail here.
            return (CanNetwork)CanNetwork.CreateNetworks(_store, factories, false).Single(n => n.ToString() == "Loopback - tests");
        }

        [Fact]
        public void ConnectReportsTheDeviceFailedWhenNoFactoryTakesTheSelectedProtocol()
        {
            // Only the CANopen factory is supplied, while XCP is selected on the next lines, so no
            // factory can take the protocol.
            var network = CreateNetwork(new CanOpen.ApplicationProtocolFactory());
            var properties = (CanNetwork.NetworkProperties)network.Properties;
            properties.CurrentProtocol = properties.Protocols.OfType<XcpProtocolProperties>().Single();
            string failed = null;
            bool disconnected = false;
            network.Disconnected += n => disconnected = true;

            // The callback receives the name of the device that failed; it runs from the pumped
            // context, so the result is waited for below.
            network.Connect(false, device => failed = device);

            Assert.True(_context.PumpUntil(() => failed != null));
            Assert.Equal("CAN device", failed);
            // A failed connect also raises Disconnected and leaves the network able to connect
            // again.
            Assert.True(disconnected);
            Assert.True(network.CanConnect);
        }

        [Fact]
        public void KeepsEachAdaptersSettingsInTheStoreAcrossARestart()
        {
            // No factories are passed, but the properties still list the CANopen and XCP protocol
            // settings, as the asserts below show.
            var properties = (CanNetwork.NetworkProperties)CreateNetwork().Properties;
            properties.CurrentBaudRate = BaudRateMode.Baud_250KBit;
            properties.IsCanFd = true;
            var xcp = properties.Protocols.OfType<XcpProtocolProperties>().Single();
            // The first identifier fits in 11 bits and the second needs 29, which is why the two
            // are built with different flags.
            xcp.DeviceId = new XcpProtocolProperties.DeviceIdentifier(new CanIdentifier(false, 0x7E0), new CanIdentifier(true, 0x18DAF100));
            properties.CurrentProtocol = xcp;

            // The store keeps them as the application does, with the binary formatter.
            var stream = new MemoryStream();
            // Setting the properties above put them in the store under the network's name; that
            // stored object is what gets serialized here.
            new BinaryFormatter().Serialize(stream, _store.Saved["Loopback - tests"]);
            stream.Position = 0;
            // The stored entry is swapped for the deserialized copy, so the second network can
            // only see what survived serialization.
            _store.Saved["Loopback - tests"] = (INetworkProperties)new BinaryFormatter().Deserialize(stream);
            var restored = (CanNetwork.NetworkProperties)CreateNetwork().Properties;

            Assert.Equal(BaudRateMode.Baud_250KBit, restored.CurrentBaudRate);
            Assert.True(restored.IsCanFd);
            // SupportsCanFd was never set by the test, yet it must come back true alongside
            // IsCanFd.
            Assert.True(restored.SupportsCanFd);
            var restoredXcp = Assert.IsType<XcpProtocolProperties>(restored.CurrentProtocol);
            Assert.Equal(xcp.DeviceId, restoredXcp.DeviceId);
            Assert.True(restored.AreValid);
            // The CANopen settings stay first in the protocol list after the restart.
            Assert.IsType<CanOpenProtocolProperties>(restored.Protocols[0]);
        }

        [Fact]
        public void AJsonSaveKeepsTheSelectedProtocolOfACopyAndOfBinaryLoadedSettings()
        {
            var properties = (CanNetwork.NetworkProperties)CreateNetwork().Properties;
            properties.CurrentProtocol = properties.Protocols.OfType<XcpProtocolProperties>().Single();
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, properties);
            stream.Position = 0;
            // With TypeNameHandling.Auto, Json.NET writes a type name where the runtime type
            // differs from the declared type, which is what lets CurrentProtocol come back as
            // XcpProtocolProperties instead of its declared type.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

            // A new adapter starts from a copy of the last used adapter's settings; binary settings are saved again as JSON.
            foreach (var loaded in new[] { new CanNetwork.NetworkProperties(properties), (CanNetwork.NetworkProperties)new BinaryFormatter().Deserialize(stream) })
            {
                var saved = JsonConvert.SerializeObject(loaded, settings);
                // Checks only the concrete type of the selected protocol after the JSON round
                // trip.
                Assert.IsType<XcpProtocolProperties>(JsonConvert.DeserializeObject<CanNetwork.NetworkProperties>(saved, settings).CurrentProtocol);
            }
        }
    }
}
