/*
 * Reads a SID laid out as the SID builder writes it and checks the descriptors the document builds
 * from it. The checks cover root attributes and policies, data types, limits, computed and
 * bit-field parameters, arrays and lookup tables, groups, functions and event statuses. It also
 * checks which items count as settings. A second test expects FormatException for the wrong file
 * format type, uncompressed text, and a reference to an undefined enumeration. Each test writes to
 * its own temporary path, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.Sid.Tests
{
    public class SidDocumentTests : IDisposable
    {
        // Laid out as the SID builder's SidFileWriter writes it: root attributes, policies,
        // enumerations, data items nested in Namespace elements, arrays and lookup tables,
        // groups, functions, then event lists in their own Namespace elements.
        private const string SidXml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Turbine Version-3"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" Identifier=""5418-1234"" ApplicationDescription=""Turbine control"" xsi:noNamespaceSchemaLocation=""Sid17.xsd"">
  <NonVolatileProtocol Type=""NonVolatileGroup1"" />
  <SecurityProtocol Type=""Servlink"">
    <Level Number=""1"" Name=""Operator"" />
    <Level Number=""2"" Name=""Service"" />
  </SecurityProtocol>
  <SettingsPolicies AllowGroupCombinations=""false"" StrictConversion=""true"" AllowPartial=""true"" />
  <Enumeration Name=""ModeEnum"" Else=""Unknown"">
    <Element Name=""Off"" Value=""0"" />
    <Element Name=""Run"" Value=""2"" />
  </Enumeration>
  <Namespace Name=""Motor"">
    <DataItem Name=""Mode"" Access=""ReadWrite"">
      <Integer Enumeration=""ModeEnum"" Size=""16"" IsSigned=""false"" />
      <CommunicationProperties Handle=""33820720"" />
      <InitialValue>Run</InitialValue>
      <Security Operation=""Write"" Level=""2"" />
      <NonVolatileGroupId>1</NonVolatileGroupId>
    </DataItem>
    <DataItem Name=""Speed"" Access=""ReadWrite"">
      <Integer Size=""16"" IsSigned=""true"" MaximumPercentageChange=""5"" />
      <CommunicationProperties Handle=""33751089"" />
      <Units>rpm</Units>
      <InitialValue>100</InitialValue>
      <Minimum Inclusive=""true""><Constant>-500</Constant></Minimum>
      <Maximum Inclusive=""false""><Constant>3000</Constant></Maximum>
      <Description>Shaft speed</Description>
      <NonVolatileGroupId>1</NonVolatileGroupId>
    </DataItem>
    <DataItem Name=""SpeedPercent"">
      <Float Precision=""PrecisionHigh"" />
      <CommunicationProperties Handle=""0"" />
      <Expression>Motor.Speed 0.05 0</Expression>
    </DataItem>
    <DataItem Name=""Status"">
      <BitFields Size=""8"" IsSigned=""false"">
        <Field Name=""Ready"" Position=""0"" />
        <Field Name=""Fault"" Position=""3"" />
      </BitFields>
      <CommunicationProperties Handle=""16908292"" />
    </DataItem>
    <DataItem Name=""Label"" Access=""ReadWrite"">
      <String MaximumSize=""7"" Encoding=""ASCII"" />
      <CommunicationProperties Handle=""38797320"" />
      <InitialValue>pump</InitialValue>
      <NonVolatileGroupId>2</NonVolatileGroupId>
    </DataItem>
  </Namespace>
  <DataItem Name=""CurveX"" Access=""ReadWrite"">
    <MultiParamArray>
      <MultiParamArrayElement><CommunicationProperties Handle=""1"" /><Integer Size=""16"" IsSigned=""true"" /><NonVolatileGroupId>1</NonVolatileGroupId></MultiParamArrayElement>
      <MultiParamArrayElement><CommunicationProperties Handle=""2"" /><Integer Size=""16"" IsSigned=""true"" /><NonVolatileGroupId>1</NonVolatileGroupId></MultiParamArrayElement>
      <MultiParamArrayElement><CommunicationProperties Handle=""3"" /><Integer Size=""16"" IsSigned=""true"" /><NonVolatileGroupId>1</NonVolatileGroupId></MultiParamArrayElement>
    </MultiParamArray>
    <CommunicationProperties Handle=""0"" />
    <InitialValue>0 50 100</InitialValue>
  </DataItem>
  <DataItem Name=""CurveY"" Access=""ReadWrite"">
    <MultiParamArray>
      <MultiParamArrayElement><CommunicationProperties Handle=""4"" /><Integer Size=""16"" IsSigned=""true"" /></MultiParamArrayElement>
      <MultiParamArrayElement><CommunicationProperties Handle=""5"" /><Integer Size=""16"" IsSigned=""true"" /></MultiParamArrayElement>
      <MultiParamArrayElement><CommunicationProperties Handle=""6"" /><Integer Size=""16"" IsSigned=""true"" /></MultiParamArrayElement>
    </MultiParamArray>
    <CommunicationProperties Handle=""0"" />
    <Expression>0.5 10</Expression>
  </DataItem>
  <LookupTable OutputArray=""CurveY"">
    <Index Name=""CurveX"" Input=""Motor.Speed"" />
  </LookupTable>
  <Group Name=""Basic"" Type=""Simple"">
    <Parameter>Motor.Status-Ready</Parameter>
    <Parameter>Motor.Status</Parameter>
    <Parameter>Motor.Speed</Parameter>
  </Group>
  <Function Name=""ResetCounters"" InvokeValue=""7"" ConfirmationMessage=""Reset all counters?"">
    <InvokeDataItem Name=""Cmd.Reset"" Access=""ReadWrite"">
      <Integer Size=""8"" IsSigned=""false"" />
      <CommunicationProperties Handle=""33685512"" />
    </InvokeDataItem>
    <ErrorMessage Value=""3"" Message=""Counters locked"" />
  </Function>
  <Namespace Name=""Events"">
    <EventStatus Name=""Alarms"" CommandName=""Acknowledge"" CommandAllName=""AcknowledgeAll"">
      <CommunicationProperties Handle=""16842752"" />
      <CommandCommunicationProperties Handle=""33620000"" />
      <SelectorCommunicationProperties Handle=""33620001"" />
      <Attribute Name=""Severity"" IsConst=""True"">
        <Integer Size=""8"" IsSigned=""false"" />
      </Attribute>
      <Attribute Name=""Count"" IsConst=""False"">
        <Integer Size=""16"" IsSigned=""false"" />
      </Attribute>
      <Event Identifier=""11""><Constant>3</Constant><Description>Overspeed</Description></Event>
      <Event Identifier=""12""><Constant>1</Constant></Event>
    </EventStatus>
  </Namespace>
</ServiceInterfaceDefinition>";

        /// <summary>
        /// A new GUID per test instance keeps parallel runs from sharing a file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "5418-1234-" + Guid.NewGuid().ToString("N") + ".sid");

        public void Dispose()
        {
            if (File.Exists(_path)) File.Delete(_path);
        }

        [Fact]
        public void ReadsWhatTheSidBuilderWrites()
        {
            // Written in the Compress format type, which SidDocument accepts here, unlike the
            // Settings type and plain text in the rejection test.
            FormattedFile.Write(_path, SidXml, FormattedStream.FormatTypes.Compress);
            var sid = new SidDocument(_path);

            Assert.Equal("Turbine Version-3", sid.Specification);
            Assert.Equal(ApplicationIdentifier.CreateFromSidFile("5418-1234", ".sid"), sid.Identifier);
            Assert.Equal(NonVolatileProtocolType.NonVolatileGroup1, sid.NonVolatileProtocol);
            Assert.Equal(PartialSettingsAllowed.Allow, sid.AllowPartialSettingsCreation);
            Assert.False(sid.AllowSettingsGroupCombinations);
            Assert.True(sid.SupportsServlinkSecurity);
            // Type="Servlink" is the level-password login.
            Assert.Equal(SecurityDescriptor.AuthenticationTypes.Password, sid.SecurityDescriptor.ServlinkAuthenticationType);
            Assert.Equal("Service", sid.SecurityDescriptor.SecurityLevels[2]);

            var speed = (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Motor.Speed")];
            Assert.Equal(new IntegerDescriptor(16, true), speed.DataTypeDescriptor);
            Assert.Equal(5u, ((IntegerDescriptor)speed.DataTypeDescriptor).MaximumPercentageChange);
            Assert.Equal(AccessType.ReadWrite, speed.Access);
            Assert.Equal(33751089u, speed.CommunicationProperties.ServlinkHandle);
            Assert.Equal("rpm", speed.Units);
            Assert.True(speed.IsSetting);
            Assert.False(speed.Maximum.Inclusive);
            // The maximum of 3000 is exclusive, so 2999 parses and 3000 does not. The inclusive
            // minimum of -500 is not exercised.
            Assert.True(speed.CanParse(new TextValue("2999")));
            Assert.False(speed.CanParse(new TextValue("3000")));

            var mode = (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Motor.Mode")];
            var modeType = (EnumeratedIntegerDescriptor)mode.DataTypeDescriptor;
            // The data type holds the same enumeration instance the document registers under
            // ModeEnum, not a copy.
            Assert.Same(sid.EnumerationDescriptors[new ParameterName("ModeEnum")], modeType.Enumeration);
            Assert.Equal("Run", mode.InitialValue.AsString());
            // Level 2 comes from the Security element for the Write operation.
            Assert.Equal(2, mode.WriteSecurityLevel);

            var computed = (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Motor.SpeedPercent")];
            // SpeedPercent has an Expression based on Motor.Speed and no Access attribute, and it
            // reads back as ReadOnly.
            Assert.True(computed.IsComputed);
            Assert.Equal(new ParameterName("Motor.Speed"), computed.ComputedBaseParameterName);
            Assert.Equal(AccessType.ReadOnly, computed.Access);

            var ready = (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Motor.Status-Ready")];
            Assert.True(ready.IsBitField);
            Assert.Equal(new ParameterName("Motor.Status"), ready.BitFieldBaseParameterName);
            // 8 is binary 1000: bit 0 (Ready) is clear, giving False, and bit 3 (Fault) is set,
            // giving True. Bit fields are named by the base name, a dash and the field name.
            Assert.Equal("False", ((BitFieldBooleanDescriptor)ready.DataTypeDescriptor).Extract(new TextValue("8")).AsString());
            Assert.Equal("True", ((BitFieldBooleanDescriptor)((ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Motor.Status-Fault")]).DataTypeDescriptor).Extract(new TextValue("8")).AsString());

            var label = (StringDescriptor)((ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Motor.Label")]).DataTypeDescriptor;
            // A 7-character ASCII string occupies 8 bytes.
            Assert.Equal(8, label.ByteCount);

            var table = (LookupTableDescriptor)sid.LookupTableDescriptors[new ParameterName("CurveY")];
            Assert.Equal(1, table.IndexCount);
            Assert.Equal(new ParameterName("CurveX"), table.IndexArrayDescriptors[0].Name);
            Assert.Equal(new ParameterName("Motor.Speed"), table.InputParameterNames[0]);
            var output = (IArrayDescriptor)table.OutputArrayDescriptor.DataTypeDescriptor;
            Assert.Equal(3, output.Size);
            // CurveY's expression is "0.5 10". The expected -10 matches multiplier 0.5 and offset
            // 10 applied in reverse: (5 − 10) / 0.5 = −10.
            Assert.Equal("-10", output.UserToDevice(new TextValue("5")).AsString());
            Assert.Equal(3, ((ParameterDescriptor)sid.ArrayDescriptors[new ParameterName("CurveX")]).InitialValue.ElementCount);

            var group = (GroupDescriptor)sid.GroupDescriptors["Basic"];
            Assert.True(group.IncludesParameter(new ParameterName("Motor.Status-Ready")));
            Assert.True(sid.SupportsGroups);

            var function = (FunctionDescriptor)sid.FunctionDescriptors[new ParameterName("ResetCounters")];
            Assert.Equal(7u, function.InvokeValue);
            // The function has a ConfirmationMessage, and the error message for value 3 is looked
            // up by that value.
            Assert.True(function.RequiresConfirmation);
            Assert.Equal(new ParameterName("Cmd.Reset"), function.InvokeParameterDescriptor.Name);
            Assert.Equal("Counters locked", function.ErrorMessages[3]);

            var alarms = (EventStatusDescriptor)sid.EventStatusDescriptors[new ParameterName("Events.Alarms")];
            Assert.Equal(2, alarms.Attributes.Count);
            // Severity is the constant attribute (IsConst True), and event 11's Constant is 3.
            Assert.Equal("3", alarms.ConstantAttributeValue(11, alarms.Attributes[0]).AsString());
            Assert.Contains(alarms.Commands, c => c.IsCommandAll && c.Name == "AcknowledgeAll");
            Assert.Equal(33620001u, alarms.SelectorCommunicationProperties.ServlinkHandle);

            // Motor.SpeedPercent and Motor.Status have no NonVolatileGroupId and are left out.
            // CurveX counts through its elements' group.
            var settings = sid.Settings.Select(s => s.Name.DisplayName).OrderBy(n => n).ToArray();
            // CurveY is the lookup table, a setting through its index array.
            Assert.Equal(new[] { "CurveX", "CurveY", "Motor.Label", "Motor.Mode", "Motor.Speed" }, settings);
            // Group 2 comes only from Motor.Label, and group 1 from the other settings.
            Assert.Equal(new uint[] { 1, 2 }, sid.NonVolatileGroupIds);
        }

        [Fact]
        public void FilesOfAnotherKindOrWithBrokenContentAreRejected()
        {
            // The same XML is written with the Settings format type and must be refused as a SID.
            FormattedFile.Write(_path, SidXml, FormattedStream.FormatTypes.Settings);
            Assert.Throws<FormatException>(() => new SidDocument(_path));

            // Plain, unformatted text is refused as well.
            File.WriteAllText(_path, SidXml);
            Assert.Throws<FormatException>(() => new SidDocument(_path));

            // Written in the Sid format type, but Motor.Mode now names an enumeration that no
            // Enumeration element defines.
            FormattedFile.Write(_path, SidXml.Replace(@"Enumeration=""ModeEnum""", @"Enumeration=""Missing"""), FormattedStream.FormatTypes.Sid);
            Assert.Throws<FormatException>(() => new SidDocument(_path));
        }
    }
}
