/*
 * Reads and writes the two fields of a structure on a CANopen node over a loopback bus. The node
 * holds the structure as one object, 0x220001, which is the multiplexor 2228225 in the SID: one
 * byte for Mode followed by two for Limit. The device is built with the SID from the folder, and
 * each field is read and written by its own parameter name.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LoopbackCan;
using Obtanix.Can;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.ToolKit.SidSelection;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>A structure of a CANopen node's SID, its fields read and written through the device's parameter document.</summary>
    public partial class CommunicationsTests
    {
        [Fact]
        public void ReadsAndWritesTheFieldsOfAStructureOnACanOpenNode()
        {
            var bus = new LoopbackBus();
            var node = new CanOpenNode.CanOpenNode(bus, 5, 368, 1234, "5418-1234");
            _cleanUp.Add(node);
            // Mode is 4 and Limit is -300, in the byte order BitConverter uses on this machine.
            node.SetObject(0x220001, new byte[] { 4 }.Concat(BitConverter.GetBytes((short)-300)).ToArray(), true);
            var adapter = LoopbackCanChannelBuilder.Register(bus, "structures");
            _cleanUp.Add(new Unregistration(adapter));
            FormattedFile.Write(Path.Combine(_sidFolder, "5418-1234.sid"), @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-1"" Identifier=""5418-1234"">
  <Structure Name=""Pump.Config"" Access=""ReadWrite"">
    <CommunicationProperties CANopenMultiplexor=""2228225"" />
    <DataItem Name=""Mode"" Access=""ReadWrite""><Integer Size=""8"" IsSigned=""false"" /></DataItem>
    <DataItem Name=""Limit"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /></DataItem>
  </Structure>
</ServiceInterfaceDefinition>");
            _services.SidProvider = new SidFileStore(_sidFolder);
            var network = _loop.Run(() =>
            {
                var n = Networks()["Loopback - structures"];
                ((CanNetwork.NetworkProperties)n.Properties).CurrentProtocol = new CanOpenProtocolProperties(TimeSpan.FromSeconds(5));
                return n;
            });
            node.Start();
            var result = Build(network, true);

            Assert.Equal("4", Read(result.Document, "Pump.Config.Mode"));
            Assert.Equal("-300", Read(result.Document, "Pump.Config.Limit"));
            var written = new TaskCompletionSource<bool>();
            _loop.Run(() => result.Document.Parameter(new ParameterName("Pump.Config.Limit")).WriteValue(new TextValue("1200"), ok => written.TrySetResult(ok), null));
            Assert.True(Wait(written.Task));
            // Writing Limit alone must rewrite the whole object, with Mode's byte still 4 and
            // Limit now 1200.
            Assert.Equal(new byte[] { 4 }.Concat(BitConverter.GetBytes((short)1200)), node.GetObject(0x220001));
        }
    }
}
