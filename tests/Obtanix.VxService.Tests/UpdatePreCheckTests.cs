/*
 * Checks when an Application, given a device address or an open session plus the item number
 * "5418-1234" and an account, produces an update loader, raises a platform mismatch, or completes
 * its Failure task with a message. Application exposes these outcomes as tasks (Loader, Mismatch,
 * Failure), and each test blocks on them with Loop.Wait, which fails the test after 30 s instead
 * of hanging. Work that must run on the shared loop thread is posted to Loop.Instance, such as
 * loading, accepting a mismatch or connecting a network. Each test uses its own 127.0.0.x address,
 * so a device or listener from one test is never reached by another test's application.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Tcp;
using Obtanix.Tests;
using Obtanix.Update;
using Xunit;

namespace Obtanix.VxService.Tests
{
    public class UpdatePreCheckTests
    {
        [SkippableFact]
        public void MatchingDeviceGetsALoaderThatInstallsTheUpdate()
        {
            // Device and application use the same address and the same item number, so no mismatch
            // is expected and the loader should arrive directly.
            using (var device = Device.Start("127.0.0.1", "5418-1234"))
            using (var application = new Application("127.0.0.1", "5418-1234", Device.Account))
            {
                var loader = Loop.Wait(application.Loader.Task);
                // The 2500 bytes follow a repeating pattern of i * 7 truncated to a byte (i = 40
                // gives 280, stored as 24), so a dropped or misplaced block would make the
                // comparison below fail.
                var update = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
                long written = 0;
                var loaded = new TaskCompletionSource<string>();
                // Success and failure both complete the same source: null means the load finished,
                // and a string is the failure message. The progress callback keeps the last count,
                // which must end at the full 2500.
                Loop.Instance.Post(state => loader.Load(new MemoryStream(update), count => written = count,
                    () => loaded.TrySetResult(null), failure => loaded.TrySetResult(failure)), null);

                Assert.Null(Loop.Wait(loaded.Task));
                Assert.Equal(update, device.InstalledUpdate);
                Assert.Equal(update.Length, written);
                // After a successful load, communication must not be left suspended and the build
                // must not have failed.
                Assert.False(application.Network.IsCommunicationSuspended);
                Assert.False(application.Failure.Task.IsCompleted);
            }
        }

        /// <summary>With an application session open, the check goes to the host of that session's device.</summary>
        [SkippableFact]
        public void OpenServlinkSessionLeadsTheCheckToItsDevice()
        {
            // The servlink device listens on the same address as the device, on port 0, so the
            // system picks a free port; servlink.Port is read only after Start.
            using (Device.Start("127.0.0.8", "5418-1234"))
            using (var servlink = new ServlinkDevice.ServlinkDevice(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Demo.sid.xml"), IPAddress.Parse("127.0.0.8"), 0))
            {
                servlink.Start();
                var context = Loop.Instance; // set before the protocol, which takes the context when created
                var protocol = new Servlink.Tcp.ApplicationProtocolFactory();
                var network = new TcpNetwork(new MemoryPropertiesStore(), new ITcpApplicationProtocolFactory[] { protocol });
                ((NetworkProperties)network.Properties).LastConnectedDeviceIdsForSelectedProtocol = new[] { protocol.CreateDeviceIdentifier("127.0.0.8", servlink.Port) };
                var connected = new TaskCompletionSource<ISession>();
                // TrySetResult lets a later reconnect of the same session fire Connected again
                // without throwing.
                network.SessionCreated += session => session.Connected += (s, reconnecting) => connected.TrySetResult(s);
                // A refused device turns into an exception, so the wait below throws at once
                // instead of timing out.
                context.Post(state => network.Connect(false, deviceId => connected.TrySetException(new Exception(deviceId + " refused"))), null);
                var session = Loop.Wait(connected.Task);
                // The network's last device is now one where no device answers: only the session leads to 127.0.0.8.
                ((NetworkProperties)network.Properties).LastConnectedDeviceIdsForSelectedProtocol = new[] { protocol.CreateDeviceIdentifier("127.0.0.9", servlink.Port) };

                // Here the application gets the network and the already connected session instead
                // of an address.
                using (var application = new Application(network, session, "5418-1234", Device.Account))
                {
                    Assert.NotNull(Loop.Wait(application.Loader.Task));
                }
            }
        }

        [Fact]
        public void NoSessionAndNoDeviceConnectedBeforeFailTheBuild()
        {
            // The factory is created through Run on the loop thread; the first use of
            // Loop.Instance also makes that loop the program's context.
            var protocol = Loop.Instance.Run(() => new Tcp.ApplicationProtocolFactory());
            // A fresh MemoryPropertiesStore has nothing saved and no session is given, so there is
            // no device for the check to go to.
            using (var application = new Application(new TcpNetwork(new MemoryPropertiesStore(), new ITcpApplicationProtocolFactory[] { protocol }), null, "5418-1234", Device.Account))
            {
                Assert.Equal("No previously connected device was found.", Loop.Wait(application.Failure.Task));
            }
        }

        [SkippableFact]
        public void PlatformMismatchBuildsTheLoaderOnlyOnceAccepted()
        {
            // The device reports "5418-9999" while the application expects "5418-1234", which
            // completes Mismatch with an accept action instead of building a loader.
            using (Device.Start("127.0.0.2", "5418-9999"))
            using (var application = new Application("127.0.0.2", "5418-1234", Device.Account))
            {
                var accept = Loop.Wait(application.Mismatch.Task);
                Assert.False(application.Loader.Task.IsCompleted);

                // Accepting runs on the loop; only then may the loader task complete.
                Loop.Instance.Post(state => accept(), null);
                Assert.NotNull(Loop.Wait(application.Loader.Task));
            }
        }

        [SkippableFact]
        public void DeviceWithoutItemNumberGetsALoader()
        {
            // A device with no item number is not treated as a mismatch: the loader is built and
            // Mismatch stays open.
            using (Device.Start("127.0.0.3", null))
            using (var application = new Application("127.0.0.3", "5418-1234", Device.Account))
            {
                Assert.NotNull(Loop.Wait(application.Loader.Task));
                Assert.False(application.Mismatch.Task.IsCompleted);
            }
        }

        [SkippableFact]
        public void RefusedLoginAndUnreachableDeviceFailTheBuild()
        {
            // A wrong password and an address with nothing listening must give the same message,
            // and neither may produce a loader.
            using (Device.Start("127.0.0.4", "5418-1234"))
            using (var wrongPassword = new Application("127.0.0.4", "5418-1234", new AccountBasedSecurityCredentials(Device.Account.Name, "guess")))
            using (var nobodyThere = new Application("127.0.0.5", "5418-1234", Device.Account))
            {
                Assert.Equal("Unable to connect to device 127.0.0.4. Try again later.", Loop.Wait(wrongPassword.Failure.Task));
                Assert.Equal("Unable to connect to device 127.0.0.5. Try again later.", Loop.Wait(nobodyThere.Failure.Task));
                Assert.False(wrongPassword.Loader.Task.IsCompleted || nobodyThere.Loader.Task.IsCompleted);
            }
        }

        /// <summary>The connection polls its command every 3 s: a device that never answers ends the link.</summary>
        [SkippableFact]
        public void SilentDeviceFailsTheBuild()
        {
            // The listener accepts connections but never answers, so the connection's poll is left
            // unanswered.
            var silent = new TcpListener(IPAddress.Parse("127.0.0.6"), Tcp.ApplicationProtocolFactory.DefaultPortNumber);
            try
            {
                silent.Start();
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AccessDenied)
            {
                Skip.If(true, "Listening on port 667 needs root.");
            }
            try
            {
                using (var application = new Application("127.0.0.6", "5418-1234", Device.Account))
                {
                    // StartsWith leaves room for text after the device address in the message.
                    Assert.StartsWith("Unable to connect to device 127.0.0.6", Loop.Wait(application.Failure.Task));
                }
            }
            finally
            {
                // Stopped in finally, so the port is released even when the assertion fails.
                silent.Stop();
            }
        }

        [SkippableFact]
        public void LoadFailsWhenTheDeviceIsGone()
        {
            IUpdateLoader loader;
            // The device is not in a using block because it is disposed partway through, after the
            // loader exists.
            var device = Device.Start("127.0.0.7", "5418-1234");
            using (var application = new Application("127.0.0.7", "5418-1234", Device.Account))
            {
                loader = Loop.Wait(application.Loader.Task);
                device.Dispose();
                var loaded = new TaskCompletionSource<string>();
                Loop.Instance.Post(state => loader.Load(new MemoryStream(new byte[100]), count => { },
                    () => loaded.TrySetResult(null), failure => loaded.TrySetResult(failure)), null);

                // The message is matched exactly, including its two spaces.
                Assert.Equal("Connection with the device was lost.  The update was not loaded.", Loop.Wait(loaded.Task));
                Assert.False(application.Network.IsCommunicationSuspended);
            }
        }
    }
}
