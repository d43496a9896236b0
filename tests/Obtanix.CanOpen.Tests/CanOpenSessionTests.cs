/*
 * Runs a CANopen session end to end against the bench's loopback node. The tests cover
 * identification, reads and writes (including a 20-byte string), an object the node lacks, the
 * event list, a read replaced by a more urgent one, and reconnection after the node goes silent.
 * Each test builds a fresh bench and calls Connect first. The Read and Write helpers start a
 * request and pump the bench's context until its callback has run, because replies are only
 * delivered through that context.
 */
using System;
using System.Linq;
using System.Text;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Obtanix.CanOpen.Tests
{
    public class CanOpenSessionTests : IDisposable
    {
        readonly CanOpenBench _bench = new CanOpenBench();

        public void Dispose()
        {
            _bench.Dispose();
        }

        /// <summary>
        /// The handler is attached before UpdateValue so that a reply delivered during pumping is
        /// not missed.
        /// </summary>
        IBasicParameter Read(string name)
        {
            var parameter = _bench.Document.Parameter(new ParameterName(name));
            bool updated = false;
            parameter.ValueUpdated += p => updated = true;
            parameter.UpdateValue();
            // Fails with the parameter's name if no update arrives within PumpUntil's wait.
            Assert.True(_bench.Context.PumpUntil(() => updated), name + " was not read.");
            return parameter;
        }

        void Write(IBasicParameter parameter, string value)
        {
            bool? written = null;
            // The completion callback gets a success flag; null marks it as not yet called.
            parameter.WriteValue(new TextValue(value), ok => written = ok, null);
            Assert.True(_bench.Context.PumpUntil(() => written.HasValue), parameter.Name + " was not written.");
            Assert.True(written.Value);
            // Clears the cached value, so the next Read reports what the node sends back rather
            // than what was just written.
            parameter.BeUnvalued();
        }

        [Fact]
        public void FindsTheNodeByItsHeartbeatIdentifiesItAndReadsAndWritesItsObjects()
        {
            _bench.Connect();

            // These values come from the node's constructor arguments in the bench.
            Assert.Equal("5", _bench.Session.Identifier);
            Assert.Equal("368-1234", _bench.Session.DeviceId);
            Assert.Equal(new ApplicationIdentifier("5418-1234", ".sid"), _bench.Session.ApplicationId);
            Assert.True(_bench.Session.IsConnected);

            var speed = Read("Motor.Speed");
            Assert.Equal("1500", speed.TextValue.AsString());
            Write(speed, "-250");
            // The node stores the short as two little-endian bytes, the same form the bench used
            // for 1500.
            Assert.Equal(BitConverter.GetBytes((short)-250), _bench.Node.GetObject(CanOpenBench.Speed));
            Assert.Equal("-250", Read("Motor.Speed").TextValue.AsString());

            // 20 bytes: segmented both ways.
            var label = Read("Motor.Label");
            Assert.Equal("pump", label.TextValue.AsString());
            Write(label, "north station pump");
            // The node keeps the padded 20 bytes, so the trailing zero bytes are trimmed before
            // comparing.
            Assert.Equal("north station pump", Encoding.ASCII.GetString(_bench.Node.GetObject(CanOpenBench.Label)).TrimEnd((char)0));
            Assert.Equal("north station pump", Read("Motor.Label").TextValue.AsString());
        }

        [Fact]
        public void AnObjectTheNodeLacksIsAbortedAndLeavesTheSessionConnected()
        {
            _bench.Connect();

            var torque = Read("Motor.Torque");

            // The failed read still raises ValueUpdated, which is what lets Read return, but it
            // leaves no value.
            Assert.False(torque.IsValued);
            // The abort reaches the test only through the trace text.
            Assert.True(_bench.Trace.Contain("aborted by the node: 0x06020000"));
            Assert.True(_bench.Session.IsConnected);
            // A read of another object works afterwards, so one abort does not end the session.
            Assert.Equal("1500", Read("Motor.Speed").TextValue.AsString());
        }

        [Fact]
        public void ReadsTheEventList()
        {
            _bench.Connect();
            var alarms = _bench.Document.GetEventStatusParameter(new ParameterName("Events.Alarms"));
            IStructure[] events = null;
            alarms.StatusChanged += e => events = e;

            alarms.UpdateValue();

            Assert.True(_bench.Context.PumpUntil(() => events != null));
            var count = alarms.Descriptor.Attributes.Single(a => a.Name == "Count");
            // The first value of each event structure is its Identifier, in the order the node
            // stored the records.
            Assert.Equal(new[] { "11", "12" }, events.Select(e => e.Value[0].AsString()));
            // Count is taken through the descriptor's attribute, giving 3 and 1 as stored in the
            // bench's record bytes.
            Assert.Equal(new[] { "3", "1" }, events.Select(e => alarms.ExtractAttributeValue(e, count).AsString()));
        }

        [Fact]
        public void AReadReplacedByAMoreUrgentOneReportsTheValueOfTheNewRead()
        {
            _bench.Connect();
            var speed = _bench.Document.Parameter(new ParameterName("Motor.Speed"));
            string first = null;
            // Keeps only the first reported value, so any later update cannot hide a wrong first
            // one.
            speed.ValueUpdated += p => first = first ?? (speed.IsValued ? speed.TextValue.AsString() : "unvalued");

            int requests = _bench.Node.SdoRequestCount;
            // The first read is sent with argument 250; the one below, with 0, is the one the test
            // name calls more urgent.
            speed.UpdateValue(250);
            _bench.Context.Pump();
            // The node has answered; its reply now waits on the context, behind the test.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => _bench.Node.SdoRequestCount > requests, 10000));
            // Gives the first reply time to reach the context before the node's value changes.
            System.Threading.Thread.Sleep(300);
            // The node now holds 7, so only a read sent after this line can report it.
            _bench.Node.SetObject(CanOpenBench.Speed, BitConverter.GetBytes((short)7), true);
            speed.UpdateValue(0);

            Assert.True(_bench.Context.PumpUntil(() => first != null));
            // The first update must carry 7, which shows the reply to the replaced read was not
            // reported.
            Assert.Equal("7", first);
        }

        [Fact]
        public void ANodeThatFallsSilentIsReconnectedWhenItComesBack()
        {
            // A short timeout makes the lost node show up quickly.
            _bench.Connect(0.5);
            bool reconnecting = false, reconnected = false;
            _bench.Session.Reconnecting += s => reconnecting = true;
            _bench.Session.Connected += (s, wasReconnecting) => reconnected = wasReconnecting;

            _bench.Node.Stop();
            // A read is needed for the connection to try the silent node and notice it is gone.
            _bench.Document.Parameter(new ParameterName("Motor.Speed")).UpdateValue();
            // The connection gives up after 3 tries of 0.5 s on its timer thread.
            Assert.True(_bench.Context.PumpUntil(() => reconnecting), "The lost node was not noticed.");
            _bench.Node.Start();

            // Reconnection waits for the node's heartbeat, so a much longer wait is allowed here.
            Assert.True(_bench.Context.PumpUntil(() => reconnected, 60000), "The node was not reconnected.");
            // The same session object survives the outage instead of being disposed.
            Assert.False(_bench.Session.IsDisposed);
            Assert.Equal("1500", Read("Motor.Speed").TextValue.AsString());
        }
    }
}
