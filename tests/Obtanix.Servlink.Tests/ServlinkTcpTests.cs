/*
 * Exercises a Servlink client against the rig's device over a direct connection: fetching the SID,
 * reading, writing and polling parameters, running legacy functions, LockIO, and reconnecting
 * after a timeout. Calls into parameters, documents and the network are marshalled onto
 * Loop.Instance through Run. The test thread blocks in Loop.Wait on a TaskCompletionSource that a
 * loop callback completes. The Read, Write and Parameter helpers package that pattern. Each test
 * builds its own Rig in a using block and waits for the document before looking anything up in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.Servlink.Parameter;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Xunit;

namespace Obtanix.Servlink.Tests
{
    public class ServlinkTcpTests
    {
        /// <summary>
        /// Subscribes before calling UpdateValue within one loop turn, so the reply reaches the
        /// handler. The NoImmediateCallback variant keeps the value already held from completing
        /// the task early. TrySetResult tolerates the handler firing again on later updates.
        /// Returns null when the parameter is still unvalued after the update.
        /// </summary>
        private static TextValue Read(IBasicOrArrayParameter parameter)
        {
            var updated = new TaskCompletionSource<bool>();
            Loop.Instance.Run(() =>
            {
                parameter.SubscribeValueUpdatedNoImmediateCallback(p => updated.TrySetResult(true));
                parameter.UpdateValue();
            });
            Loop.Wait(updated.Task);
            return Loop.Instance.Run(() => parameter.IsValued ? parameter.TextValue : null);
        }

        /// <summary>
        /// Returns the ok flag that the write's completion callback reports. False means the device
        /// or the constraint refused the write, as for a read-only parameter or an out-of-range
        /// value.
        /// </summary>
        private static bool Write(IBasicParameter parameter, string value)
        {
            var written = new TaskCompletionSource<bool>();
            Loop.Instance.Run(() => parameter.WriteValue(new TextValue(value), ok => written.TrySetResult(ok), null));
            return Loop.Wait(written.Task);
        }

        /// <summary>
        /// Looks the parameter up on the loop by its dotted name, such as Engine.Speed.
        /// </summary>
        private static IBasicParameter Parameter(IParameterDocument document, string name)
        {
            return Loop.Instance.Run(() => document.Parameter(new ParameterName(name)));
        }

        [Fact]
        public void ConnectsDirectlyReadsTheSidFromTheDeviceAndReadsAValue()
        {
            using (var rig = new Rig())
            {
                var document = rig.WaitForDocument();

                // The first connection completes Connected with false. After the reconnect in
                // ReconnectsAfterARequestTimesOutAndPollsAgain, it completes with true.
                Assert.False(Loop.Wait(rig.Connected.Task));
                // The SID read from the device is stored under Session.SidFolder as
                // ServlinkDemo-1.sid, matching the identifier asserted below. Opening that file on
                // its own checks that it holds all of the device's descriptors.
                var sidFile = Path.Combine(Session.SidFolder, "ServlinkDemo-1.sid");
                var sid = new SidDocument(sidFile);
                Assert.Equal("ServlinkDemo-1", sid.Identifier.Identifier);
                Assert.Equal(rig.Device.Sid.ParameterDescriptors.Count, sid.ParameterDescriptors.Count);
                Assert.Equal(sid.Identifier, document.SidDocument.Identifier);
                // 1500 and 81.5 are the device's starting values. The double is compared to 3
                // decimal places.
                Assert.Equal(1500, Read(Parameter(document, "Engine.Speed")).AsInt());
                Assert.Equal(81.5, Read(Parameter(document, "Engine.Temperature")).AsDouble(), 3);
            }
        }

        [Fact]
        public void ReadsTheSidFromTheDeviceOverALongerFileOfTheSameName()
        {
            var sidFile = Path.Combine(Session.SidFolder, "ServlinkDemo-1.sid");
            // A reference copy, written by the same WriteSidFile from the demo XML, gives the
            // length the downloaded file must have.
            var deviceSid = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sid");
            ServlinkDevice.ServlinkDevice.WriteSidFile(File.ReadAllText(Rig.DemoSidXml), deviceSid);
            Directory.CreateDirectory(Session.SidFolder);
            // Pre-fills the target path with 1 << 20 = 1,048,576 bytes, so a download that wrote
            // over the file without truncating it would leave a tail behind.
            File.WriteAllBytes(sidFile, new byte[1 << 20]);
            using (var rig = new Rig())
            {
                rig.WaitForDocument();
            }
            // Equal lengths show that the downloaded SID replaced the larger file's whole content.
            Assert.Equal(new FileInfo(deviceSid).Length, new FileInfo(sidFile).Length);
            File.Delete(deviceSid);
        }

        [Fact]
        public void ConnectingAgainToTheConnectedDeviceOpensNoSecondSession()
        {
            using (var rig = new Rig())
            {
                rig.WaitForDocument();

                // Asks the network to connect again while the session is open; the device id of a
                // failed attempt would go to ConnectFailed.
                Loop.Instance.Run(() => rig.Network.Connect(true, deviceId => rig.ConnectFailed.TrySetResult(deviceId)));

                // Exactly one session must remain after the second connect.
                Assert.Single(Loop.Instance.Run(() => rig.Network.Sessions));
            }
        }

        [Fact]
        public void PollsAGroupInOneRequestAndFallsBackToSingleReadsWhenTheDeviceRefusesIt()
        {
            // Runs once with a device that accepts ReadMultipleValues and once with one that
            // refuses it, each time on a fresh rig.
            foreach (var multiRead in new[] { true, false })
            {
                using (var rig = new Rig(configure: device => device.SupportsMultiRead = multiRead))
                {
                    var document = rig.WaitForDocument();
                    var names = new[] { "Engine.Speed", "Engine.Temperature", "Engine.Label", "Engine.Running" };
                    var parameters = names.Select(name => Parameter(document, name)).ToArray();
                    // Changed before the group polls, so the read must return 1234 from the device
                    // instead of the starting 1500.
                    rig.Device.SetValue("Engine.Speed", "1234");
                    var group = Loop.Instance.Run(() => rig.Network.ApplicationProtocolFactory.CreateUpdateGroup(rig.Session, 100, null));
                    var done = new TaskCompletionSource<bool>();
                    Loop.Instance.Run(() =>
                    {
                        // Completion is signalled by the last parameter's update, after which all
                        // four values are checked.
                        parameters.Last().SubscribeValueUpdatedNoImmediateCallback(p => done.TrySetResult(true));
                        foreach (var parameter in parameters) group.Add(parameter, this);
                        group.UpdateParameters();
                    });
                    Loop.Wait(done.Task);

                    Assert.Equal(new[] { "1234", "81.5", "pump", "True" },
                        Loop.Instance.Run(() => parameters.Select(p => p.TextValue.AsString()).ToArray()));
                    // One batched request either way; once refused, each value is read on its own.
                    Assert.Equal(1, rig.Device.RequestCount("ReadMultipleValues"));
                    // For example, without multi-read the refused batch is followed by 4 ReadValue
                    // requests, one per name; with multi-read there are 0.
                    Assert.Equal(multiRead ? 0 : names.Length, rig.Device.RequestCount("ReadValue"));
                }
            }
        }

        [Fact]
        public void WritesAValueAndIsRefusedForAReadOnlyOne()
        {
            using (var rig = new Rig())
            {
                var document = rig.WaitForDocument();
                var setpoint = Parameter(document, "Engine.SpeedSetpoint");

                // The accepted write leaves 2000 on the device, and a fresh read returns it.
                Assert.True(Write(setpoint, "2000"));
                Assert.Equal("2000", rig.Device.GetValue("Engine.SpeedSetpoint"));
                Assert.Equal(2000, Read(setpoint).AsInt());

                var speed = Parameter(document, "Engine.Speed");
                // Engine.Speed refuses the write, and the device keeps 1500.
                Assert.False(Write(speed, "10"));
                Assert.Equal("1500", rig.Device.GetValue("Engine.Speed"));
                // 4000 fails the local write constraint, and a write of it is refused with the
                // device still at 2000.
                Assert.False(Loop.Instance.Run(() => setpoint.WriteConstraint.IsValid(new TextValue("4000"))));
                Assert.False(Write(setpoint, "4000"));
                Assert.Equal("2000", rig.Device.GetValue("Engine.SpeedSetpoint"));
            }
        }

        [Fact]
        public void WritesAnArrayInChunksThatFitTheDeviceAndReadsItBack()
        {
            using (var rig = new Rig())
            {
                var document = rig.WaitForDocument();
                var curve = Loop.Instance.Run(() => document.GetArrayParameter(new ParameterName("Curve")));
                // 100 elements computed as i * 7 - 50, running -50, -43, ... up to 643.
                var values = Enumerable.Range(0, 100).Select(i => new TextValue((i * 7 - 50).ToString())).ToArray();
                var written = new TaskCompletionSource<bool>();

                Loop.Instance.Run(() => curve.WriteValues(0, values, ok => written.TrySetResult(ok), null));

                Assert.True(Loop.Wait(written.Task));
                // The device stores the array as its elements joined by single spaces, and it
                // received them in 2 WriteArray requests.
                Assert.Equal(string.Join(" ", values.Select(v => v.AsString())), rig.Device.GetValue("Curve"));
                Assert.Equal(2, rig.Device.RequestCount("WriteArray"));
                // Replacing the device's value before reading shows that the read returns what the
                // device holds (0 to 99), not the values just written.
                rig.Device.SetValue("Curve", string.Join(" ", Enumerable.Range(0, 100)));
                Assert.Equal(Enumerable.Range(0, 100).Select(i => i.ToString()), Read(curve).Elements.Select(e => e.AsString()));
            }
        }

        [Fact]
        public void RunsLegacyFunctionsUntilTheDeviceReportsReady()
        {
            using (var rig = new Rig())
            {
                var document = rig.WaitForDocument();
                // The casts expect Calibrate to be a LegacyFunction1Descriptor and ResetCounters a
                // LegacyFunction2Descriptor.
                var calibrate = (LegacyFunction1Descriptor)Loop.Instance.Run(() => document.FunctionDescriptor(new ParameterName("Calibrate")));
                var reset = (LegacyFunction2Descriptor)Loop.Instance.Run(() => document.FunctionDescriptor(new ParameterName("ResetCounters")));
                var finished1 = new TaskCompletionSource<string>();
                var finished2 = new TaskCompletionSource<string>();

                // Calibrate takes an array of arguments, here an offset of 5; ResetCounters takes
                // a single invoke value, 3. Each reports either "finished" or its error text into
                // its own task.
                Loop.Instance.Run(() => new LegacyFunction1Write(calibrate, new[] { new TextValue("5") },
                    () => finished1.TrySetResult("finished"), error => finished1.TrySetResult(error), document, null));
                Loop.Instance.Run(() => new LegacyFunction2Write(reset, new TextValue("3"),
                    () => finished2.TrySetResult("finished"), error => finished2.TrySetResult(error), document, null));

                Assert.Equal("finished", Loop.Wait(finished1.Task));
                Assert.Equal("finished", Loop.Wait(finished2.Task));
                // The device must have run both functions, Calibrate first, and the calibration
                // leaves Calibrate.Result at 0.
                Assert.Equal(new[] { "Calibrate(1) Calibrate.Offset=5", "ResetCounters(3)" }, rig.Device.FunctionLog);
                Assert.Equal("0", rig.Device.GetValue("Calibrate.Result"));

                // The document still holds the invoke value read as ready: a device busy again refuses the function.
                rig.Device.FunctionDuration = TimeSpan.FromMinutes(1);
                // With a one-minute function duration the device stays busy under invoke value 4,
                // which the refused invocation quotes in its error.
                rig.Device.SetValue("ResetCounters.Invoke", "4");
                var busy = new TaskCompletionSource<string>();
                Loop.Instance.Run(() => new LegacyFunction2Write(reset, new TextValue("3"),
                    () => busy.TrySetResult("finished"), error => busy.TrySetResult(error), document, null));
                Assert.EndsWith("The device is currently performing a ResetCounters function: 4.", Loop.Wait(busy.Task));
            }
        }

        [Fact]
        public void ShutsTheDeviceDownThroughLockIO()
        {
            using (var rig = new Rig())
            {
                var document = rig.WaitForDocument();
                var result = new TaskCompletionSource<string>();

                // LockIO reports either a SessionRequestResult or an error string; both are turned
                // into text so one task can carry either.
                Loop.Instance.Run(() => document.LockIO(r => result.TrySetResult(r.ToString()), error => result.TrySetResult(error), null, null, null));

                Assert.Equal(SessionRequestResult.Success.ToString(), Loop.Wait(result.Task));
                // A successful LockIO leaves the device shut down.
                Assert.True(rig.Device.IsShutDown);
            }
        }

        [Fact]
        public void ReconnectsAfterARequestTimesOutAndPollsAgain()
        {
            using (var rig = new Rig())
            {
                var document = rig.WaitForDocument();
                // The initial connection is awaited first, then Connected is replaced so that it
                // can signal the reconnect.
                Loop.Wait(rig.Connected.Task);
                rig.Connected = new TaskCompletionSource<bool>();
                var speed = Parameter(document, "Engine.Speed");
                var polled = new TaskCompletionSource<string>();
                var polledAgain = new TaskCompletionSource<string>();
                var pollingGroup = Loop.Instance.Run(() => rig.Network.CreatePollingGroup());
                Loop.Instance.Run(() =>
                {
                    // One handler tells the two expected values apart and completes a separate
                    // task for each.
                    speed.SubscribeValueUpdatedNoImmediateCallback(p =>
                    {
                        if (speed.IsValued && speed.TextValue.AsString() == "1600") polled.TrySetResult("1600");
                        if (speed.IsValued && speed.TextValue.AsString() == "1700") polledAgain.TrySetResult("1700");
                    });
                    speed.AddToPollingGroup(pollingGroup, this);
                });
                // A silent device stops answering, so the next poll request times out.
                rig.Device.Silent = true;

                // The timeout must trigger Reconnecting, and the parameter loses its value while
                // the link is down.
                Assert.True(Loop.Wait(rig.Reconnecting.Task));
                Assert.False(Loop.Instance.Run(() => speed.IsValued));
                // Set while the device is silent, so 1600 can only be seen through a poll after
                // the reconnect.
                rig.Device.SetValue("Engine.Speed", "1600");
                rig.Device.Silent = false;
                Assert.True(Loop.Wait(rig.Connected.Task));
                Assert.Equal("1600", Loop.Wait(polled.Task));
                // A second change shows that polling goes on past the first poll after
                // reconnecting.
                rig.Device.SetValue("Engine.Speed", "1700");
                Assert.Equal("1700", Loop.Wait(polledAgain.Task));
                // The polling group is disposed on the loop before the rig is disposed.
                Loop.Instance.Run(() => pollingGroup.Dispose());
            }
        }
    }
}
