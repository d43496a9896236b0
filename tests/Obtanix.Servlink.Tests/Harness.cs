/*
 * Brings up a local ServlinkDevice and a TcpNetwork using the Servlink TCP protocol, and connects
 * the network to the device. Network objects are created and called through Loop.Instance.Run.
 * Results arrive through TaskCompletionSource fields that the tests wait on with Loop.Wait. The
 * constructor attaches every handler before calling Connect, so events raised while connecting
 * reach them. Dispose disposes the network on the loop before disposing the device.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.Tcp;
using Obtanix.Tests;
using Xunit;
using ServlinkTcp = Obtanix.Servlink.Tcp;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obtanix.Servlink.Tests
{
    /// <summary>
    /// A stand-in device serving the demo SID (or the one given), and the TCP/IP network with the Servlink protocol
    /// pointed at it, connected as the application connects: the SID is read from the device when
    /// the session asks for it, and the device's parameter document comes with Connected.
    /// </summary>
    internal sealed class Rig : IDisposable
    {
        public static readonly string DemoSidXml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Demo.sid.xml");

        public readonly ServlinkDevice.ServlinkDevice Device;
        public readonly TcpNetwork Network;
        public DataAccess.ISession Session;
        public readonly TaskCompletionSource<IParameterDocument> Document = new TaskCompletionSource<IParameterDocument>();
        public readonly TaskCompletionSource<string> ConnectFailed = new TaskCompletionSource<string>();
        public readonly TaskCompletionSource<bool> Reconnecting = new TaskCompletionSource<bool>();
        /// <summary>
        /// This is the only completion source that is not readonly, so a test can replace it before
        /// waiting for a later Connected.
        /// </summary>
        public TaskCompletionSource<bool> Connected = new TaskCompletionSource<bool>();

        public Rig(string host = "127.0.0.1", Action<ServlinkDevice.ServlinkDevice> configure = null,
            SessionCredentialsRequiredDelegate credentials = null, SessionFingerPrintConfirmationRequiredDelegete fingerPrint = null, string sidPath = null)
        {
            // The device is created with port 0, and its Port is read after Start to build the
            // device identifier.
            Device = new ServlinkDevice.ServlinkDevice(sidPath ?? DemoSidXml, IPAddress.Parse(host), 0);
            configure?.Invoke(Device);
            Device.Start();
            var factory = Loop.Instance.Run(() => new ServlinkTcp.ApplicationProtocolFactory());
            Network = Loop.Instance.Run(() => new TcpNetwork(new MemoryPropertiesStore(), new ITcpApplicationProtocolFactory[] { factory }));
            var properties = (NetworkProperties)Network.Properties;
            properties.LastConnectedDeviceIdsForSelectedProtocol = new[] { factory.CreateDeviceIdentifier(host, Device.Port) };
            // TrySetResult keeps the first document; later events don't throw.
            Network.DeviceCreated += device => device.ParameterDocumentAvailable += document => Document.TrySetResult(document);
            Network.SessionCreated += session =>
            {
                Session = session;
                if (credentials != null) session.CredentialsRequested += credentials;
                if (fingerPrint != null) session.FingerPrintConfirmationRequested += fingerPrint;
                session.SidRequested += SidRequested;
                session.Reconnecting += s => Reconnecting.TrySetResult(true);
                session.Connected += (s, wasReconnecting) => Connected.TrySetResult(wasReconnecting);
            };
            // Connect is called only after all handlers are attached. A failure reports the device
            // identifier through ConnectFailed.
            Loop.Instance.Run(() => Network.Connect(true, deviceId => ConnectFailed.TrySetResult(deviceId)));
        }

        public IParameterDocument WaitForDocument() => Loop.Wait(Document.Task);

        private void SidRequested(DataAccess.ISession session)
        {
            // GetSidFromDevice must return true. A failure message completes ConnectFailed, the
            // same source used for connect failures.
            Assert.True(session.GetSidFromDevice(null, message => ConnectFailed.TrySetResult(message)));
        }

        public void Dispose()
        {
            Loop.Instance.Run(() => Network.Dispose());
            Device.Dispose();
        }
    }
}
