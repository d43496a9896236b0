// The bench of the CANopen tests: a stand-in node on a loopback bus, the CAN network that the
// program builds over it (CanNetwork.CreateNetworks with the CANopen factory), a SID for the node,
// and a synchronization context that runs the posted work on the test thread while it waits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LoopbackCan;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obtanix.CanOpen.Tests
{
    /// <summary>
    /// Collects trace output so tests can check for a message written during a session.
    /// </summary>
    sealed class TraceLines : System.Diagnostics.TraceListener
    {
        public readonly List<string> Lines = new List<string>();

        /// <summary>
        /// Trace writes can come from threads other than the test thread, so every access to Lines
        /// takes the same lock.
        /// </summary>
        public override void Write(string message) { lock (Lines) Lines.Add(message); }

        public override void WriteLine(string message) { lock (Lines) Lines.Add(message); }

        /// <summary>
        /// Matches a substring anywhere in any collected line, so a message split over Write calls
        /// may not match.
        /// </summary>
        public bool Contain(string text) { lock (Lines) return Lines.Any(l => l.Contains(text)); }
    }

    /// <summary>A node, the network over its bus, and (once connected) its session and parameter document.</summary>
    class CanOpenBench : IDisposable
    {
        /// <summary>
        /// Object addresses on the node; the SID's CANopenMultiplexor values are their decimal
        /// forms, for example 0x200001 is 2097153.
        /// </summary>
        public const uint Speed = 0x200001, Label = 0x200100, EventState = 0x210001, EventRecords = 0x210002;

        public readonly PumpContext Context = new PumpContext();
        public readonly LoopbackBus Bus = new LoopbackBus();
        public readonly global::CanOpenNode.CanOpenNode Node;
        public readonly TraceLines Trace = new TraceLines();
        readonly LoopbackCanChannelBuilder _builder;
        /// <summary>
        /// A fresh file name for each bench, so that benches never share a SID file.
        /// </summary>
        readonly string _sidPath = Path.Combine(Path.GetTempPath(), "canopen-bench-" + Guid.NewGuid() + ".sid");
        /// <summary>
        /// Holds the device names passed to the connect-failed callback; Connect asserts it stays
        /// empty.
        /// </summary>
        readonly List<string> _failures = new List<string>();
        public INetwork Network;
        public ISession Session;

        public CanOpenBench()
        {
            SynchronizationContextProvider.Singleton.Context = Context;
            // Routes trace output into Trace so that tests can look for abort messages.
            System.Diagnostics.Trace.Listeners.Add(Trace);
            // The session tests expect this node to show up as identifier "5", device "368-1234"
            // and application "5418-1234".
            Node = new global::CanOpenNode.CanOpenNode(Bus, 5, 368, 1234, "5418-1234");
            Node.SetObject(Speed, BitConverter.GetBytes((short)1500), true);
            // The label is padded with zero bytes to the SID's maximum size of 20.
            Node.SetObject(Label, Encoding.ASCII.GetBytes("pump".PadRight(20, '\0')), true);
            Node.SetObject(EventState, BitConverter.GetBytes(1), false);
            // Two event records: identifier 11 counted 3 times, identifier 12 once.
            Node.SetObject(EventRecords, new byte[] { 11, 0, 3, 0, 12, 0, 1, 0 }, false, true);
            // The SID file must exist before a session asks for it during Connect.
            WriteSid();
            _builder = LoopbackCanChannelBuilder.Register(Bus, "bench");
        }

        /// <summary>
        /// Stays null until a session has been created and its device has a parameter document.
        /// </summary>
        public IParameterDocument Document => Network.GetDevice(Session)?.ParameterDocument;

        /// <summary>CreateNetworks, the loopback network's Connect, the node's heartbeat, its SID.</summary>
        public void Connect(double timeoutSeconds = 5)
        {
            // A new empty store each time, so no saved settings from another run apply.
            var networks = CanNetwork.CreateNetworks(new MemoryPropertiesStore(), new ICanApplicationProtocolFactory[] { new ApplicationProtocolFactory() }, false);
            Network = networks.Single(n => n.ToString() == "Loopback - bench");
            ((CanNetwork.NetworkProperties)Network.Properties).CurrentProtocol = new CanOpenProtocolProperties(TimeSpan.FromSeconds(timeoutSeconds));
            // Subscribed before Connect so that the session is captured when it appears; its SID
            // request is answered with the temporary file.
            Network.SessionCreated += session =>
            {
                Session = session;
                session.SidRequested += s => s.SidDocument = new SidDocument(_sidPath);
            };
            Network.Connect(true, _failures.Add);
            // The node starts only after the network is connected, so its heartbeat arrives while
            // the network is already listening.
            Node.Start();
            // PumpUntil runs the posted work until the document appears, and returns false if it
            // does not.
            Assert.True(Context.PumpUntil(() => Document != null), "The node's session did not connect.");
            Assert.Empty(_failures);
        }

        void WriteSid()
        {
            // Torque's multiplexor, 3145729, is 0x300001, an object the node never had set; the
            // abort test relies on this.
            const string xml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-1"" Identifier=""5418-1234"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:noNamespaceSchemaLocation=""Sid22.xsd"">
  <Namespace Name=""Motor"">
    <DataItem Name=""Speed"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties CANopenMultiplexor=""2097153"" /></DataItem>
    <DataItem Name=""Label"" Access=""ReadWrite""><String MaximumSize=""20"" Encoding=""ASCII"" /><CommunicationProperties CANopenMultiplexor=""2097408"" /></DataItem>
    <DataItem Name=""Torque""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties CANopenMultiplexor=""3145729"" /></DataItem>
  </Namespace>
  <Namespace Name=""Events"">
    <EventStatus Name=""Alarms"">
      <CommunicationProperties CANopenMultiplexor=""2162690"" />
      <StateCommunicationProperties CANopenMultiplexor=""2162689"" />
      <Attribute Name=""Identifier"" IsConst=""False""><Integer Size=""16"" IsSigned=""false"" /></Attribute>
      <Attribute Name=""Count"" IsConst=""False""><Integer Size=""16"" IsSigned=""false"" /></Attribute>
      <Event Identifier=""11""><Description>Overspeed</Description></Event>
      <Event Identifier=""12""><Description>Dry run</Description></Event>
    </EventStatus>
  </Namespace>
</ServiceInterfaceDefinition>";
            FormattedFile.Write(_sidPath, xml);
        }

        public void Dispose()
        {
            // Shuts down in reverse order of construction: the network, then the node, then the
            // channel registration, the trace listener and the SID file.
            Network?.Dispose();
            Node.Dispose();
            _builder.Unregister();
            System.Diagnostics.Trace.Listeners.Remove(Trace);
            File.Delete(_sidPath);
        }
    }
}
