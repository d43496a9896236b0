/*
 * Tests offline settings built from a SID kept in the bench folder. The first test adds, edits and
 * removes single settings, saves them, and reopens the file against the SID to check what was
 * kept. It then shows that a SID without partial settings refuses a removal. The second test
 * checks that a programming file can be neither matched nor merged when the SID gives no address
 * for its identifier. Each test owns a Bench whose folder holds the SIDs and files it writes, and
 * Dispose releases it after the test.
 */
using System;
using Xunit;

namespace Obtanix.Automation.Tests
{
    /// <summary>Settings files edited offline one setting at a time, and checked against a programming file.</summary>
    public sealed class OfflineSettingsTests : IDisposable
    {
        /// <summary>
        /// A SID that allows partial settings: four Motor items in non-volatile group 1, two
        /// enumerations, and a logic manager whose three inputs take their values from the Inputs
        /// enumeration.
        /// </summary>
        private const string PartialSidXml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-1"" Identifier=""5418-1234"">
  <SettingsPolicies AllowPartial=""true"" />
  <Enumeration Name=""Modes""><Element Name=""Cold"" Value=""0"" /><Element Name=""Hot"" Value=""1"" /></Enumeration>
  <Enumeration Name=""Inputs""><Element Name=""Start"" Value=""1"" /><Element Name=""Stop"" Value=""2"" /><Element Name=""Alarm"" Value=""3"" /></Enumeration>
  <Namespace Name=""Motor"">
    <DataItem Name=""Speed"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><InitialValue>100</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
    <DataItem Name=""Gain"" Access=""ReadWrite""><Float /><InitialValue>1.5</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
    <DataItem Name=""Label"" Access=""ReadWrite""><String MaximumSize=""20"" Encoding=""ASCII"" /><InitialValue>pump</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
    <DataItem Name=""Mode"" Access=""ReadWrite""><EnumeratedInteger Size=""16"" Enumeration=""Modes"" /><InitialValue>Cold</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
  </Namespace>
  <LogicManager Name=""Pump.Logic"" DelayOnText=""Delay on"" DelayOffText=""Delay off"" DelayUnits=""ms"">
    <Input Enumeration=""Inputs"" /><Input Enumeration=""Inputs"" /><Input Enumeration=""Inputs"" /><InitialValue>0 0 Input Or Input And Always Start Stop Alarm</InitialValue>
  </LogicManager>
</ServiceInterfaceDefinition>";

        /// <summary>
        /// xUnit creates one instance for each test, so every test gets its own bench and folder.
        /// </summary>
        private readonly Bench _bench = new Bench();

        public void Dispose()
        {
            _bench.Dispose();
        }

        [Fact]
        public void SettingsAreAddedEditedAndRemovedOneByOneWhereTheSidAllowsPartialSettings()
        {
            // The returned SID path is kept so the saved file can be reopened against it below.
            string sid = _bench.WriteSid("5418-1234.sid", PartialSidXml);
            string file = _bench.PathOf("partial.wset");
            using (var settings = Tasks.CreateSettings("Pump Version-1", _bench.Folder, true))
            {
                // Partial settings start without the SID's items, so each one must be added before
                // it can be read back.
                Assert.False(settings.SettingExists("Motor.Speed"));
                // The values match the SID types: a short for the signed 16-bit Speed, a float for
                // Gain, then a string and an enumeration element name.
                settings.AddSetting("Motor.Speed", (short)250);
                settings.AddSetting("Motor.Gain", 2.5f);
                settings.AddStringSetting("Motor.Label", "north");
                settings.AddEnumeratedSetting("Motor.Mode", "Hot");
                // The arguments are three input selectors, three unary operators, two binary
                // operators, then the on and off delays in ms. The read-back after the set call
                // below confirms this order.
                settings.AddLogicManagerSetting("Pump.Logic", "Start", "Alarm", "Stop", "Input", "NotInput", "Always", "Or", "And", 100, 200);
                settings.SetStringValue("Motor.Label", "south");
                // Boiling is not an element of the Inputs enumeration, so the whole set is refused
                // with exactly this message.
                Assert.Equal("'Boiling' is not an input of Pump.Logic.", Assert.Throws<ArgumentException>(
                    () => settings.SetLogicManagerValue("Pump.Logic", "Stop", "Boiling", "Alarm", "NotInput", "Input", "None", "Xor", "Or", 5, 6)).Message);
                settings.SetLogicManagerValue("Pump.Logic", "Stop", "Start", "Alarm", "NotInput", "Input", "None", "Xor", "Or", 5, 6);
                // Gain is removed after being added, so the saved file must not contain it.
                settings.RemoveSetting("Motor.Gain");
                settings.SaveToFile(file);
            }

            using (var settings = Tasks.OpenSettings(file, sid))
            {
                // These values come from the file, not from the SID's InitialValues: 250 rather
                // than 100, and south rather than pump.
                Assert.Equal(250, settings.GetValue<short>("Motor.Speed"));
                Assert.Equal("south", settings.GetValue<string>("Motor.Label"));
                // An enumerated setting reads back as its element name, not as its number.
                Assert.Equal("Hot", settings.GetValue<string>("Motor.Mode"));
                Assert.False(settings.SettingExists("Motor.Gain"));
                var logic = settings.GetLogicManagerValue("Pump.Logic");
                // Only the first selector and the first operators are compared, together with the
                // delays as unsigned ints.
                Assert.Equal(new object[] { 5u, 6u, "Stop", "NotInput", "Xor" }, new object[] { logic.DelayOn, logic.DelayOff, logic.InputSelector1, logic.UnaryOperator1, logic.BinaryOperator1 });
            }

            // A SID that does not allow partial settings keeps its settings files whole.
            _bench.WriteSid("MyApp_1.0.sid", Bench.XcpSidXml);
            using (var whole = Tasks.CreateSettings("MyApp Version-1", _bench.Folder))
            {
                // On this SID, RemoveSetting throws a plain Exception rather than an
                // ArgumentException.
                Assert.Equal("Sid file does not allow partial settings", Assert.Throws<Exception>(() => whole.RemoveSetting("Motor.Speed")).Message);
            }
        }

        /// <summary>A SID file carries no address of its identifier (only an object file does), so no programming file matches it.</summary>
        [Fact]
        public void AProgrammingFileDoesNotMatchSettingsWhoseSidHasNoIdentifierAddress()
        {
            _bench.WriteSid("MyApp_1.0.sid", Bench.XcpSidXml);
            using (var settings = Tasks.CreateSettings("MyApp Version-1", _bench.Folder))
            {
                // The lambda maps every address to the SID identifier, yet matching still fails
                // because the SID has no address to look up.
                Assert.False(settings.IsCompatibleProgrammingFile(address => "MyApp_1.0"));
                // Merging needs that same address, so it throws instead of returning an
                // enumerator.
                Assert.Equal("The SID does not have an address for the SID identifier", Assert.Throws<Exception>(() => settings.GetMergeEnumerator(address => "MyApp_1.0")).Message);
            }
        }
    }
}
