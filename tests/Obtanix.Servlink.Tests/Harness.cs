using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.Tcp;
using Xunit;
using ServlinkTcp = Obtanix.Servlink.Tcp;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obtanix.Servlink.Tests
{
    /// <summary>
    /// The one thread on which sessions, connections and polling groups run their callbacks, as the
    /// application's UI thread does; tests run their calls on it with Invoke.
    /// </summary>
    internal sealed class Loop : SynchronizationContext
    {
        public static readonly Loop Instance = new Loop();

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        private Loop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "Test loop" };
            _thread.Start();
            SynchronizationContextProvider.Singleton.Context = this;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        public void Invoke(Action action)
        {
            Invoke(() => { action(); return true; });
        }

        public T Invoke<T>(Func<T> function)
        {
            if (Thread.CurrentThread == _thread)
            {
                return function();
            }
            var result = new TaskCompletionSource<T>();
            _queue.Add(() =>
            {
                try { result.SetResult(function()); }
                catch (Exception e) { result.SetException(e); }
            });
            return Wait(result.Task);
        }

        public static T Wait<T>(Task<T> task, int seconds = 15)
        {
            Assert.True(task.Wait(TimeSpan.FromSeconds(seconds)), "Timed out after " + seconds + " s");
            return task.Result;
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine("Loop callback failed: " + e); }
            }
        }
    }

    /// <summary>Network properties kept in memory, as the application's store keeps them in its settings.</summary>
    internal sealed class MemoryPropertiesStore : INetworkPropertiesStore
    {
        public event Action NetworkPropertiesChanged;

        public string GetLastUsedNetworkName() => TcpNetwork.NetworkName;

        public string GetLastUsedCanNetworkName() => null;

        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties) => defaultProperties;

        public void SaveNetworkProperties(string networkName, INetworkProperties properties) => NetworkPropertiesChanged?.Invoke();
    }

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
        public TaskCompletionSource<bool> Connected = new TaskCompletionSource<bool>();

        public Rig(string host = "127.0.0.1", Action<ServlinkDevice.ServlinkDevice> configure = null,
            SessionCredentialsRequiredDelegate credentials = null, SessionFingerPrintConfirmationRequiredDelegete fingerPrint = null, string sidPath = null)
        {
            Device = new ServlinkDevice.ServlinkDevice(sidPath ?? DemoSidXml, IPAddress.Parse(host), 0);
            configure?.Invoke(Device);
            Device.Start();
            var factory = new ServlinkTcp.ApplicationProtocolFactory();
            Network = Loop.Instance.Invoke(() => new TcpNetwork(new MemoryPropertiesStore(), new ITcpApplicationProtocolFactory[] { factory }));
            var properties = (NetworkProperties)Network.Properties;
            properties.LastConnectedDeviceIdsForSelectedProtocol = new[] { factory.CreateDeviceIdentifier(host, Device.Port) };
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
            Loop.Instance.Invoke(() => Network.Connect(true, deviceId => ConnectFailed.TrySetResult(deviceId)));
        }

        public IParameterDocument WaitForDocument() => Loop.Wait(Document.Task);

        private void SidRequested(DataAccess.ISession session)
        {
            Assert.True(session.GetSidFromDevice(null, message => ConnectFailed.TrySetResult(message)));
        }

        public void Dispose()
        {
            Loop.Instance.Invoke(() => Network.Dispose());
            Device.Dispose();
        }
    }
}
