/*
 * Tests the parameter document over a TestSession and TestDevice, with no real bus. The
 * constructor connects the session, builds the document and stores values for Speed, Limit and
 * Secret in the device's memory. Replies are posted to the PumpContext, so each test pumps it
 * before checking a result. The tests cover basic, array, table, logic-manager and event-status
 * parameters, as well as disconnection and saving. Dispose clears the process-wide context again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Xunit;

namespace Obtanix.DataAccess.Tests
{
    /// <summary>A parameter document over a session reads, writes and reports each kind of parameter through the session's protocol.</summary>
    public class ParameterDocumentTests : IDisposable
    {
        private readonly PumpContext _context = new PumpContext();
        private readonly TestDevice _device = new TestDevice();
        private readonly TestSession _session;
        private readonly ParameterDocument _document;

        public ParameterDocumentTests()
        {
            SynchronizationContextProvider.Singleton.Context = _context;
            _session = new TestSession(_device, TestSid.Create());
            _session.Connect();
            // The ChangeStatus here is what makes HasChanged report writes; the polling tests pass
            // the null status instead.
            _document = new ParameterDocument(null, _session, new TestParameterBuilder(), null, new ChangeStatus());
            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("1500"));
            _device.Store(TestSid.LimitAddress, TestSid.Int32, new TextValue("3000"));
            _device.Store(TestSid.SecretAddress, TestSid.Int32, new TextValue("42"));
        }

        public void Dispose()
        {
            SynchronizationContextProvider.Singleton.Context = null;
        }

        private static ParameterName Name(string name) => new ParameterName(name);

        [Fact]
        public void BasicParameterReadsAndWritesThroughTheSession()
        {
            var speed = _document.Parameter(Name("Speed"));
            // The document caches parameters, so asking twice for a name returns the same object.
            Assert.Same(speed, _document.Parameter(Name("Speed")));
            var updates = new List<string>();
            speed.ValueUpdated += p => updates.Add(((IBasicParameter)p).TextValue.ToString());

            speed.UpdateValue();
            // The read has been sent, but its reply only takes effect when the context is pumped.
            Assert.False(speed.IsValued);
            _context.Pump();
            Assert.True(speed.IsValued);
            Assert.Equal("1500", speed.TextValue.ToString());

            bool? written = null;
            speed.WriteValue(new TextValue("1750"), ok => written = ok, null);
            _context.Pump();
            Assert.True(written);
            Assert.Equal("1750", _device.Load(TestSid.SpeedAddress, TestSid.Int32).ToString());
            // A successful write raises ValueUpdated too, so both the read value and the written
            // value are reported.
            Assert.Equal(new[] { "1500", "1750" }, updates);
            Assert.True(_document.HasChanged);
        }

        [Fact]
        public void UnavailableAndRestrictedParametersAreReported()
        {
            // Each lookup returns null for a name the SID lacks or for a parameter of another
            // kind; Speed is not an array.
            Assert.Null(_document.Parameter(Name("NoSuchParameter")));
            Assert.Null(_document.GetArrayParameter(Name("Speed")));
            Assert.Null(_document.GetTableParameter(Name("Curve")));

            // With the address gone from device memory, the read fails.
            _device.Memory.Remove(TestSid.SpeedAddress);
            var speed = _document.Parameter(Name("Speed"));
            int updates = 0;
            speed.ValueUpdated += p => updates++;
            speed.UpdateValue();
            _context.Pump();
            // A failed read still raises one update, but it leaves the parameter unvalued and
            // makes TextValue throw.
            Assert.Equal(1, updates);
            Assert.False(speed.IsValued);
            Assert.Throws<InvalidOperationException>(() => speed.TextValue);

            // At authorization level 3 only Secret is read-restricted; Speed stays readable.
            _session.AuthorizedLevel = 3;
            Assert.True(_document.Parameter(Name("Secret")).IsReadRestricted);
            Assert.False(speed.IsReadRestricted);
        }

        [Fact]
        public void DisconnectUnvaluesParametersAndFailsWrites()
        {
            var speed = _document.Parameter(Name("Speed"));
            speed.UpdateValue();
            _context.Pump();
            Assert.True(speed.IsValued);

            // The read is pending when the link drops, and the pump then leaves the parameter
            // unvalued.
            speed.UpdateValue();
            _session.Drop();
            _context.Pump();
            Assert.False(speed.IsValued);

            bool? written = null;
            speed.WriteValue(new TextValue("1"), ok => written = ok, null);
            // On a disconnected session the write fails at once, without pumping, and the device
            // keeps its old value.
            Assert.False(written);
            Assert.Equal("1500", _device.Load(TestSid.SpeedAddress, TestSid.Int32).ToString());

            _session.Connect();
            speed.UpdateValue();
            _context.Pump();
            Assert.Equal("1500", speed.TextValue.ToString());

            // A write lost with the link fails, and the next write is not held up behind it.
            written = null;
            speed.WriteValue(new TextValue("2"), ok => written = ok, null);
            _session.Drop();
            Assert.False(written);
            _session.Connect();
            speed.WriteValue(new TextValue("3"), ok => written = ok, null);
            _context.Pump();
            Assert.True(written);
            Assert.Equal("3", _device.Load(TestSid.SpeedAddress, TestSid.Int32).ToString());
        }

        [Fact]
        public void LookupTableIsValuedWhenAllItsArraysAre()
        {
            // Both the axis and the output arrays are three 16-bit elements.
            var axisType = new ArrayDescriptor(TestSid.Int16, 3);
            _device.Store(TestSid.MapXAddress, axisType, new TextValue(new[] { "0", "50", "100" }));
            _device.Store(TestSid.MapYAddress, axisType, new TextValue(new[] { "10", "20", "30" }));
            var table = _document.GetTableParameter(Name("Map"));
            // The table's output array is the same object as the array parameter "Map", and its
            // first index array is "MapAxis".
            Assert.Same(table.OutputArray, _document.GetArrayParameter(Name("Map")));
            Assert.Same(table.IndexArrays[0], _document.GetArrayParameter(Name("MapAxis")));

            table.IndexArrays[0].UpdateValue();
            _context.Pump();
            // Valuing only the axis is not enough; the table counts as valued only after its own
            // UpdateValue has read every array.
            Assert.False(table.IsValued);
            table.UpdateValue();
            _context.Pump();
            Assert.True(table.IsValued);

            bool? written = null;
            // Writes the three elements starting at index 0; the write also marks the document
            // changed.
            table.OutputArray.WriteValues(0, new[] { new TextValue("11"), new TextValue("21"), new TextValue("31") }, ok => written = ok, null);
            _context.Pump();
            Assert.True(written);
            Assert.Equal("21", table.OutputArray.GetElementValue(1).ToString());
            Assert.True(_document.HasChanged);
        }

        [Fact]
        public void LogicManagerValueRoundTripsInDeviceForm()
        {
            var logic = _document.GetLogicManagerParameter(Name("Logic1"));
            var value = new LogicManagerValue(500, 200,
                LogicManagerValue.UnaryOperator.Input, LogicManagerValue.BinaryOperator.And,
                LogicManagerValue.UnaryOperator.NotInput, LogicManagerValue.BinaryOperator.Or,
                LogicManagerValue.UnaryOperator.None, "Start", "Alarm", "", logic.Descriptor);
            // The value is checked against the descriptor before it is written.
            Assert.True(LogicManagerValue.IsValid(value, logic.Descriptor));

            bool? written = null;
            logic.WriteValue(value, ok => written = ok, null);
            _context.Pump();
            Assert.True(written);

            // Clears the cached value, so the equality below proves that the value was read back
            // from the device.
            logic.BeUnvalued();
            Assert.False(logic.IsValued);
            logic.UpdateValue();
            _context.Pump();
            Assert.Equal(value, logic.Value);
            Assert.Equal(3, logic.Value.InputSelector2.Value);

            // A copy with an input selector that the descriptor does not accept fails validation.
            var invalid = new LogicManagerValue(value) { InputSelector1 = new EnumerationDescriptor.EnumerationElement("Nothing", 9) };
            Assert.False(LogicManagerValue.IsValid(invalid, logic.Descriptor));
        }

        [Fact]
        public void EventStatusReportsTheListWhenItChangesAndForNewListeners()
        {
            // One event record: 7 is looked up in the SID for its text, and 2 is the second
            // attribute.
            _device.Events.Add(new[] { new TextValue("7"), new TextValue("2") });
            var alarms = _document.GetEventStatusParameter(Name("Alarms"));
            var reports = new List<IStructure[]>();
            alarms.StatusChanged += events => reports.Add(events);

            alarms.UpdateValue();
            _context.Pump();
            alarms.UpdateValue();
            _context.Pump();
            // The second read found the same list, so StatusChanged is raised only for the first.
            Assert.Single(reports);
            var first = reports[0].Single();
            var text = alarms.Descriptor.Attributes.Single(a => a.Name == "Text");
            Assert.Equal("Overspeed", alarms.ExtractAttributeValue(first, text).ToString());
            Assert.Equal("2", alarms.ExtractAttributeValue(first, alarms.Descriptor.Attributes[1]).ToString());

            _device.Events.Clear();
            // Changing the device's event state makes the next read see a changed list.
            _device.EventState++;
            alarms.ExecuteCommand(alarms.Descriptor.Commands.Single(c => c.IsCommandAll), 0);
            _context.Pump();
            // The clear-all command with argument 0 reaches the device, and the list that follows
            // is reported as empty.
            Assert.Equal(new[] { "ClearAll:0" }, _device.Commands);
            Assert.Empty(reports.Last());

            var late = new List<IStructure[]>();
            alarms.StatusChanged += events => late.Add(events);
            alarms.UpdateValue();
            _context.Pump();
            // A handler added later gets the current list on the next read even though nothing
            // changed.
            Assert.Single(late);

            _session.Drop();
            // Commands throw at once when the session is disconnected.
            Assert.Throws<InvalidOperationException>(() => alarms.ExecuteCommand(alarms.Descriptor.Commands[0], 7));
        }

        [Fact]
        public void SaveValuesGoesToTheSessionAndClearsChanges()
        {
            var speed = _document.Parameter(Name("Speed"));
            // Both callbacks may be null.
            speed.WriteValue(new TextValue("5"), null, null);
            _context.Pump();
            Assert.True(_document.HasChanged);

            SessionRequestResult? result = null;
            string confirmation = null;
            // The fourth callback receives a confirmation message and a continuation; this test
            // confirms immediately by calling it.
            _document.SaveValues(r => result = r, f => Assert.Fail(f), null, (message, confirmed) => { confirmation = message; confirmed(); }, null);
            _context.Pump();
            Assert.Equal(SessionRequestResult.Success, result);
            Assert.NotNull(confirmation);
            Assert.Equal(1, _session.SaveCount);
            // One save reaches the session, and afterwards the document no longer reports changes.
            Assert.False(_document.HasChanged);

            _session.Drop();
            string failure = null;
            _document.SaveValues(r => result = r, f => failure = f, null, null, null);
            // With the session dropped, the failure callback runs at once, without pumping.
            Assert.NotNull(failure);
        }
    }
}
