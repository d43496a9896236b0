using System;
using System.IO;
using System.Linq;
using Obtanix.Tests;
using Obtanix.Utility;
using Xunit;

// Every network installs its synchronization context process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obtanix.Automation.Tests
{
    /// <summary>
    /// A folder of the test's own with the SIDs of the stand-in devices, written as the SID
    /// builder writes them (gzip'd XML in a formatted stream).
    /// </summary>
    internal sealed class Bench : IDisposable
    {
        public static readonly string OutputFolder = Path.GetDirectoryName(new Uri(typeof(Bench).Assembly.CodeBase).LocalPath);

        /// <summary>The XCP slave's RAM: Speed, Gain, Hours (read-only), Mode, Limit (at most 150), the curve arrays and the alarm list.</summary>
        public const uint Speed = 0x11000, Gain = 0x11004, Hours = 0x11008, Mode = 0x1100C, Limit = 0x11010, CurveX = 0x11020, CurveY = 0x11030, EventState = 0x11100, EventList = 0x11110;

        public const string XcpSidXml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""MyApp Version-1"" Identifier=""MyApp_1.0"">
  <Enumeration Name=""Modes""><Element Name=""Cold"" Value=""0"" /><Element Name=""Hot"" Value=""1"" /></Enumeration>
  <Namespace Name=""Motor"">
    <DataItem Name=""Speed"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties XcpAddress=""69632"" /><InitialValue>100</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
    <DataItem Name=""Gain"" Access=""ReadWrite""><Float /><CommunicationProperties XcpAddress=""69636"" /><InitialValue>1.5</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
    <DataItem Name=""Hours""><Integer Size=""32"" IsSigned=""false"" /><CommunicationProperties XcpAddress=""69640"" /></DataItem>
    <DataItem Name=""Mode"" Access=""ReadWrite""><EnumeratedInteger Size=""16"" Enumeration=""Modes"" /><CommunicationProperties XcpAddress=""69644"" /></DataItem>
    <DataItem Name=""Limit"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><Maximum><Constant>150</Constant></Maximum><CommunicationProperties XcpAddress=""69648"" /></DataItem>
    <DataItem Name=""Torque"" Access=""ReadWrite""><Float /><Expression>Motor.Limit 0.5 0</Expression></DataItem>
  </Namespace>
  <DataItem Name=""CurveX"" Access=""ReadWrite""><Array Size=""3""><Integer Size=""16"" IsSigned=""true"" /></Array><CommunicationProperties XcpAddress=""69664"" /><InitialValue>0 50 100</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
  <DataItem Name=""CurveY"" Access=""ReadWrite""><Array Size=""3""><Integer Size=""16"" IsSigned=""true"" /></Array><CommunicationProperties XcpAddress=""69680"" /><InitialValue>1 2 3</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
  <DataItem Name=""Ratio"" Access=""ReadWrite""><Array Size=""3""><Float /></Array><CommunicationProperties XcpAddress=""69696"" /><InitialValue>1 1 1</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
  <LookupTable OutputArray=""CurveY""><Index Name=""CurveX"" Input=""Motor.Speed"" /></LookupTable>
  <LookupTable OutputArray=""Ratio""><Index Name=""CurveX"" Input=""Motor.Speed"" /></LookupTable>
  <Group Name=""Pump""><Parameter>Motor.Speed</Parameter><Parameter>Motor.Gain</Parameter></Group>
  <Namespace Name=""Events"">
    <EventStatus Name=""Alarms"">
      <CommunicationProperties XcpAddress=""69904"" />
      <StateCommunicationProperties XcpAddress=""69888"" />
      <Attribute Name=""Identifier"" IsConst=""False""><Integer Size=""16"" IsSigned=""false"" /></Attribute>
      <Attribute Name=""Severity"" IsConst=""True""><Integer Size=""8"" IsSigned=""false"" /></Attribute>
      <Attribute Name=""Occurrences"" IsConst=""False""><Integer Size=""16"" IsSigned=""false"" /></Attribute>
      <Event Identifier=""11""><Constant>3</Constant><Description>Overspeed</Description></Event>
      <Event Identifier=""12""><Constant>1</Constant><Description>Low oil</Description></Event>
    </EventStatus>
  </Namespace>
</ServiceInterfaceDefinition>";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "automation-" + Guid.NewGuid().ToString("N"));

        public Bench()
        {
            Directory.CreateDirectory(Folder);
        }

        public string PathOf(string fileName) => Path.Combine(Folder, fileName);

        public string WriteSid(string fileName, string xml, FormattedStream.FormatTypes type = FormattedStream.FormatTypes.Sid) => FormattedFile.Write(PathOf(fileName), xml, type);

        /// <summary>An XCP slave on loopback holding the values of XcpSidXml; the SID is in the folder.</summary>
        public XcpSlave.XcpSlave StartXcpSlave()
        {
            WriteSid("MyApp_1.0.sid", XcpSidXml);
            var slave = new XcpSlave.XcpSlave(0);
            slave.Write(Speed, BitConverter.GetBytes((short)100));
            slave.Write(Gain, BitConverter.GetBytes(1.5f));
            slave.Write(Hours, BitConverter.GetBytes(7u));
            slave.Write(CurveX, new short[] { 0, 50, 100 }.SelectMany(BitConverter.GetBytes).ToArray());
            slave.Write(CurveY, new short[] { 1, 2, 3 }.SelectMany(BitConverter.GetBytes).ToArray());
            slave.Start();
            return slave;
        }

        /// <summary>
        /// Leads a port of the shared serial host (the stand-in's port table beside the tests, where
        /// the activation starts it from) to a device's TCP endpoint, at the bit rate of its line,
        /// until disposed. The port is one of the machine's serial port names, the only networks a
        /// script asks the host for; null when the machine has none.
        /// </summary>
        public static IDisposable SerialHostPort(int devicePort, int bitRate)
        {
            string table = Path.Combine(OutputFolder, "SharedSerialHost.ports");
            File.WriteAllText(table, SerialPortName + " 127.0.0.1 " + devicePort + " " + bitRate + "\n");
            return new Deletion(table);
        }

        public static readonly string SerialPortName = System.IO.Ports.SerialPort.GetPortNames().FirstOrDefault();

        private sealed class Deletion : IDisposable
        {
            private readonly string _path;

            public Deletion(string path)
            {
                _path = path;
            }

            public void Dispose()
            {
                File.Delete(_path);
            }
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
