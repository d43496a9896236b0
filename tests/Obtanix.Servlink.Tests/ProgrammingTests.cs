/*
 * Runs DeviceProgrammer against a Rig's device twice with the same two-piece image, first without
 * the programming login and then after logging in with the seed and key. Program starts the
 * programmer on the loop, waits until the listener records a final event, and returns all events
 * in order. The listener turns each callback into a short string. The failure and completion
 * callbacks also complete Ended.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obtanix.Servlink.Programming;
using Obtanix.Servlink.Request.Programming;
using Obtanix.Tests;
using Xunit;
using Device = ServlinkDevice.ServlinkDevice;

namespace Obtanix.Servlink.Tests
{
    /// <summary>The refusals DeviceProgrammer reports to its listener: no programming login, data outside the device's application memory.</summary>
    public class ProgrammingTests
    {
        [Fact]
        public void ReportsABeginRefusedWithoutTheLoginAndDataRefusedOutsideTheApplicationMemory()
        {
            using (var rig = new Rig())
            {
                rig.WaitForDocument();
                var session = (ISession)rig.Session;
                // The second piece starts 10 bytes before the end of the application memory and is
                // 20 bytes long, so it runs 10 bytes past the end.
                var image = new[]
                {
                    new KeyValuePair<uint, byte[]>(Device.ApplicationAddress, Enumerable.Repeat((byte)0x41, 300).ToArray()),
                    new KeyValuePair<uint, byte[]>(Device.ApplicationAddress + Device.ApplicationSize - 10, new byte[20])
                };

                // Without the login, beginning is refused and nothing is written.
                Assert.Equal(new[] { "begin refused 2" }, Program(session, image));

                var seed = new TaskCompletionSource<byte[]>();
                var loggedIn = new TaskCompletionSource<bool>();
                // The seed is fetched first. The login factory takes the seed and the key the
                // device computes from it.
                Loop.Instance.Run(() => session.Connection.Send(new GetProgrammingSeed(request => seed.TrySetResult(((GetProgrammingSeed)request).Seed))));
                var login = new ProgrammingSecurityLoginOperationFactory(session, Loop.Wait(seed.Task)) { Key = Device.KeyFor(Loop.Wait(seed.Task)) };
                Loop.Instance.Run(() => login.SecurityLoginOperation.Login(() => loggedIn.TrySetResult(true), failure => loggedIn.TrySetResult(false)));
                // Once logged in, the 300-byte piece goes out as 249 and 51 bytes, reported at
                // 0x00020000 and 0x00020000 + 249 = 0x000200F9. The second piece, at 0x0002FFF6,
                // is refused, which ends the run without a programmed event.
                Assert.True(Loop.Wait(loggedIn.Task));

                // Pieces fit the device's receive buffer of 256 bytes (249 of data after the request's header).
                Assert.Equal(new[] { "begin", "written 00020000", "written 000200F9", "refused 0002FFF6 5" }, Program(session, image));
                Assert.Equal("ServlinkDemo-1", rig.Device.ApplicationId);
            }
        }

        private static string[] Program(ISession session, IEnumerable<KeyValuePair<uint, byte[]>> image)
        {
            var listener = new Listener();
            Loop.Instance.Run(() => new DeviceProgrammer(session, listener).Program(image));
            // Ended completes on the first final event, whether a refusal or an outcome; the event
            // list is read after that.
            Loop.Wait(listener.Ended.Task);
            return listener.Events.ToArray();
        }

        private sealed class Listener : IProgrammingListener
        {
            public readonly List<string> Events = new List<string>();
            public readonly TaskCompletionSource<bool> Ended = new TaskCompletionSource<bool>();

            public void OnBeginProgramming() => Events.Add("begin");

            public void OnBeginProgrammingFailed(int result) => End("begin refused " + result);

            public void OnDataWriteFailed(uint address, int result) => End("refused " + address.ToString("X8") + " " + result);

            public void OnDataWritten(uint address) => Events.Add("written " + address.ToString("X8"));

            public void OnDeviceProgrammed() => End("programmed");

            public void OnDeviceProgrammingFailed() => End("programming failed");

            /// <summary>
            /// Used by every callback that ends a run. The outcome is added before Ended completes,
            /// so Program always sees it.
            /// </summary>
            private void End(string outcome)
            {
                Events.Add(outcome);
                Ended.TrySetResult(true);
            }
        }
    }
}
