/*
 * Tests polling groups and the document-user registry over a TestSession and TestDevice. A polling
 * group keeps re-reading a parameter while it has users, reads nothing while its session is
 * suspended, and stops once the last user is removed. The registry hands a document to users
 * registered for the same device name, whether they registered before or after the document became
 * available. A small NetworkBase subclass checks that a network creates one device per added
 * session and gives it a document once that session connects.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Xunit;

namespace Obtanix.DataAccess.Tests
{
    /// <summary>Polling groups keep reading the parameters of their users; the user registry joins users to documents.</summary>
    public class PollingAndUsersTests : IDisposable
    {
        private readonly PumpContext _context = new PumpContext();
        private readonly TestDevice _device = new TestDevice();
        private readonly TestSession _session;
        private readonly ParameterDocument _document;

        public PollingAndUsersTests()
        {
            SynchronizationContextProvider.Singleton.Context = _context;
            _session = new TestSession(_device, TestSid.Create());
            _session.Connect();
            _document = new ParameterDocument(null, _session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("1"));
        }

        public void Dispose()
        {
            SynchronizationContextProvider.Singleton.Context = null;
        }

        [Fact]
        public void PollingGroupRereadsWhileUsedAndStopsWhenSuspendedOrRemoved()
        {
            var provider = new ParameterPollingGroupProvider();
            // The provider keeps one group per priority, returning the same group again for
            // Continuous and a different one for Low.
            var group = provider.GetParameterPollingGroup(Priority.Continuous);
            Assert.Same(group, provider.GetParameterPollingGroup(Priority.Continuous));
            Assert.NotSame(group, provider.GetParameterPollingGroup(Priority.Low));

            var speed = _document.Parameter(new ParameterName("Speed"));
            var seen = new List<string>();
            speed.ValueUpdated += p => seen.Add(speed.TextValue.ToString());
            var user1 = new object();
            var user2 = new object();
            // The same parameter is added for two users; the first pump gives exactly one read,
            // not one per user.
            speed.AddToPollingGroup(group, user1);
            speed.AddToPollingGroup(group, user2);
            _context.Pump();
            Assert.Equal(new[] { "1" }, seen);

            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("2"));
            // No further request is made, so the new value can only come from the group's own
            // timer re-reading.
            Assert.True(_context.PumpUntil(() => seen.Contains("2")));

            // A tick of the group's timer (Poll) reads nothing while the session is suspended.
            ParameterPollingGroup.Suspend(_session);
            _context.Pump();
            // The pump lets the suspension take effect before the read count is taken.
            int readsWhileSuspended = _device.Reads;
            ((ParameterPollingGroup)group).Poll();
            _context.Pump();
            Assert.Equal(readsWhileSuspended, _device.Reads);
            ParameterPollingGroup.Restore(_session);

            speed.RemoveFromPollingGroup(group, user1);
            int readsBefore = _device.Reads;
            // With user2 still attached, polling goes on for more than one further read.
            Assert.True(_context.PumpUntil(() => _device.Reads > readsBefore + 1));

            // Nor once its last user is gone.
            speed.RemoveFromPollingGroup(group, user2);
            _context.Pump();
            // Counted after a pump, so only reads started by the Poll call below would be counted.
            int readsAfter = _device.Reads;
            ((ParameterPollingGroup)group).Poll();
            _context.Pump();
            Assert.Equal(readsAfter, _device.Reads);
            provider.Dispose();
        }

        /// <summary>
        /// Records each notification in order, and keeps the document it was given until it becomes
        /// unavailable.
        /// </summary>
        private sealed class User : IParameterDocumentUser
        {
            public readonly List<string> Calls = new List<string>();
            public IParameterDocument Document;

            public DeviceName DeviceName { get; set; }

            public void ParametersAvailable(IParameterDocument parameterDocument, IParameterPollingGroupProvider pollingGroupProvider)
            {
                Document = parameterDocument;
                Calls.Add("available");
            }

            public void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
            {
                Document = null;
                Calls.Add("unavailable");
            }

            public void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
            {
                Calls.Add("security");
            }
        }

        [Fact]
        public void RegistryTellsTheUsersOfTheDocumentsDevice()
        {
            var engine = new DeviceName("Engine");
            // The document is tied to the device name Engine, which decides which users it
            // reaches.
            _document.ToolDeviceToSidSpecificationsMap = new ToolDeviceToSidSpecificationsMap(engine, _session.SidDocument);
            var registry = new ParameterDocumentUserRegistry();
            var early = new User { DeviceName = engine };
            var other = new User { DeviceName = new DeviceName("Gearbox") };
            registry.RegisterParameterDocumentUser(early, () => NullParameterPollingGroupProvider.Singleton);
            // A Gearbox user is registered without a provider factory; it must never be called.
            registry.RegisterParameterDocumentUser(other, null);

            registry.ParametersAvailable(_document);
            Assert.Same(_document, early.Document);
            Assert.Empty(other.Calls);

            var late = new User { DeviceName = engine };
            // A user that registers after the document is available gets it during registration.
            registry.RegisterParameterDocumentUser(late, null);
            Assert.True(registry.IsRegistered(late));
            Assert.Same(_document, late.Document);

            registry.UnregisterParameterDocumentUser(late);
            // Unregistering sends "unavailable" to that user right away.
            Assert.Equal(new[] { "available", "unavailable" }, late.Calls);

            registry.ParametersUnavailable(_document);
            // The early user gets "available" and then "unavailable", once each.
            Assert.Equal(new[] { "available", "unavailable" }, early.Calls);
            registry.Dispose();
        }

        [Fact]
        public void NetworkGivesEachConnectedSessionADeviceWithItsDocument()
        {
            var network = new TestNetwork();
            var devices = new List<Device>();
            var available = new List<IParameterDocument>();
            network.DeviceCreated += d =>
            {
                devices.Add(d);
                d.ParameterDocumentAvailable += available.Add;
            };
            var session = new TestSession(_device, TestSid.Create());
            network.Add(session);
            // The device is created as soon as the session is added, but it has no document until
            // the session connects.
            Assert.Single(devices);
            Assert.Null(devices[0].ParameterDocument);

            session.Connect();
            Assert.Single(available);
            // The document announced by the device is the same one the network returns for that
            // session.
            Assert.Same(available[0], network.GetDevice(session).ParameterDocument);
            var speed = available[0].Parameter(new ParameterName("Speed"));
            speed.UpdateValue();
            _context.Pump();
            Assert.Equal("1", speed.TextValue.ToString());

            bool disconnected = false;
            network.Disconnected += n => disconnected = true;
            network.Disconnect();
            Assert.True(disconnected);
            // Disconnect raises Disconnected, empties the session list and disposes the session.
            Assert.Empty(network.Sessions);
            Assert.True(session.IsDisposed);
        }

        /// <summary>
        /// Exposes AddSession so that the test can add sessions without any real connect logic.
        /// </summary>
        private sealed class TestNetwork : NetworkBase
        {
            public TestNetwork()
                : base(new Builder(), null)
            {
            }

            public override INetworkProperties Properties => null;

            public override IApplicationProtocolFactory ApplicationProtocolFactory => null;

            public override void Connect(bool interfaceDescriptionRequired, Action<string> connectFailed)
            {
            }

            public void Add(ISession session)
            {
                AddSession(session);
            }

            private sealed class Builder : IParameterDocumentBuilder
            {
                /// <summary>
                /// Builds each device's document with the given SID map and the null change status.
                /// </summary>
                public IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap map)
                    => new ParameterDocument(map, session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
            }
        }
    }
}
