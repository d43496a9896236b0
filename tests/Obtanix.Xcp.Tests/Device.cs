/*
 * Starts an XCP slave when constructed and builds a session to it, either through the TCP factory
 * with Connect or over a loopback CAN bus with ConnectOverCan. Every session call goes through Run
 * or Call on one Loop, which the static constructor makes the program's context. Session events
 * are queued as strings in Events, and Await drains that queue. Connect or ConnectOverCan must
 * come first, because Parameter, ArrayParameter and Read use the SID and parameter builder that
 * they set. Dispose tears everything down in reverse: session, CAN pieces, slave, then the
 * temporary SID file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LoopbackCan;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tcp;
using Obtanix.Tests;
using Obtanix.Xcp.Tcp;

namespace Obtanix.Xcp.Tests
{
    /// <summary>
    /// The stand-in XCP slave and a session that 005's public factory builds to it (over TCP, or
    /// over a loopback CAN bus through the CAN network). Session work runs on one thread, as on
    /// the application's UI thread; the test waits for the callbacks.
    /// </summary>
    internal sealed class Device : IDisposable
    {
        /// <summary>
        /// Patience bounds both Await and Call.
        /// </summary>
        public static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);
        /// <summary>
        /// The library path is found next to the test assembly, with CodeBase's URI turned into a
        /// local path.
        /// </summary>
        public static readonly string SeedKeyLibraryPath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Device).Assembly.CodeBase).LocalPath), "libxcpseedkey.so");

        /// <summary>
        /// These addresses are both slave memory locations and the XcpAddress values written into
        /// the SID, so parameters built from the SID read and write the memory the tests fill
        /// through Slave.
        /// </summary>
        public const uint Speed = 0x00011000;
        public const uint Curve = 0x00011020;
        public const uint EventState = 0x00011100;
        public const uint EventList = 0x00011110;
        public const uint Version = 0x00010100;

        /// <summary>
        /// One loop for every Device instance; the static constructor registers it before any
        /// session is built.
        /// </summary>
        private static readonly Loop Context = new Loop();

        /// <summary>
        /// The GUID makes each instance's SID path unique, so two devices never overwrite each
        /// other's file.
        /// </summary>
        private readonly string _sidPath = Path.Combine(Path.GetTempPath(), "MyApp_1.0-" + Guid.NewGuid().ToString("N") + ".sid");

        static Device()
        {
            SynchronizationContextProvider.Singleton.Context = Context;
        }

        public Device()
        {
            Slave.Start();
        }

        public XcpSlave.XcpSlave Slave { get; } = new XcpSlave.XcpSlave(0);

        public ApplicationProtocolFactory Factory { get; } = new ApplicationProtocolFactory();

        /// <summary>
        /// Set by Connect or ConnectOverCan and used by Parameter and ArrayParameter; it stays null
        /// until one of them runs.
        /// </summary>
        private IParameterBuilder _parameterBuilder;
        /// <summary>
        /// The three CAN fields are set only by ConnectOverCan; Dispose treats a non-null
        /// _canNetwork as the sign that all three need releasing.
        /// </summary>
        private INetwork _canNetwork;
        private XcpSlave.CanPort _canPort;
        private LoopbackCanChannelBuilder _canChannelBuilder;

        public ISession Session { get; private set; }

        public ISidDocument Sid { get; private set; }

        /// <summary>Session events in order: SidRequested, Connected, Reconnected, Reconnecting, Aborted, ConnectFailed.</summary>
        public BlockingCollection<string> Events { get; } = new BlockingCollection<string>();

        /// <summary>Connects; with a SID the device is identified and the SID given when the session asks for it.</summary>
        public void Connect(bool interfaceDescriptionRequired = true, string seedKeyLibrary = null)
        {
            // With an interface description, the SID is built and both the x64 and x86
            // seed-and-key paths get the same library; null leaves it unset.
            if (interfaceDescriptionRequired)
            {
                var sid = CreateSid();
                sid.XcpApplicationProtocolConfiguration.x64SeedAndKeyFunctionDllPath = seedKeyLibrary;
                sid.XcpApplicationProtocolConfiguration.x86SeedAndKeyFunctionDllPath = seedKeyLibrary;
                Sid = sid;
            }
            _parameterBuilder = Factory.ParameterBuilder;
            // Sessions are built on the loop for the one device at the slave's port; a failed
            // connect queues ConnectFailed, and each created session is wired up by
            // SessionCreated.
            Run(() => Factory.BuildSessions(
                new[] { Factory.CreateDeviceIdentifier("127.0.0.1", Slave.Port) },
                interfaceDescriptionRequired,
                (e, id) => Events.Add("ConnectFailed"),
                SessionCreated,
                id => false));
        }

        /// <summary>Puts the slave on a loopback CAN bus and connects the CAN network with the XCP on CAN factory.</summary>
        public void ConnectOverCan()
        {
            Sid = CreateSid();
            var bus = new LoopbackBus();
            var deviceId = new XcpProtocolProperties.DeviceIdentifier(new CanIdentifier(false, 0x7E0), new CanIdentifier(false, 0x7E8));
            // The CanPort joins the slave to the bus on the same command and response ids that the
            // protocol properties use, so the network's frames reach the slave and its replies
            // come back.
            _canPort = new XcpSlave.CanPort(Slave, bus, deviceId.CommandId, deviceId.ResponseId);
            _canChannelBuilder = LoopbackCanChannelBuilder.Register(bus, "xcp");
            var factory = new Can.ApplicationProtocolFactory();
            _parameterBuilder = factory.ParameterBuilder;
            Run(() =>
            {
                // Single throws unless exactly one created network has this name.
                _canNetwork = CanNetwork.CreateNetworks(new MemoryPropertiesStore(), new ICanApplicationProtocolFactory[] { factory }, false)
                    .Single(n => n.ToString() == "Loopback - xcp");
                ((CanNetwork.NetworkProperties)_canNetwork.Properties).CurrentProtocol = new XcpProtocolProperties(deviceId);
                // Subscribed before Connect, so the session created by the connect is not missed.
                _canNetwork.SessionCreated += SessionCreated;
                _canNetwork.Connect(true, failure => Events.Add("ConnectFailed"));
            });
        }

        private SidDocument CreateSid()
        {
            // The SID is written fresh on every call and then loaded from that file.
            WriteSid();
            return new SidDocument(_sidPath);
        }

        private void SessionCreated(ISession session)
        {
            Session = session;
            session.SidRequested += s =>
            {
                Events.Add("SidRequested");
                // Sid is null when Connect ran without an interface description, so the session
                // then gets no SID.
                s.SidDocument = Sid;
            };
            session.Connected += (s, reconnected) => Events.Add(reconnected ? "Reconnected" : "Connected");
            session.Reconnecting += s => Events.Add("Reconnecting");
            session.Aborted += s => Events.Add("Aborted");
        }

        /// <summary>True when the event comes before the others that end a connect.</summary>
        public bool Await(string expected)
        {
            // The deadline is fixed once, so Patience caps the whole wait across all events; Max
            // turns a negative remainder into zero, because TryTake rejects negative spans and
            // reads exactly -1 ms as wait forever.
            var deadline = DateTime.Now + Patience;
            string next;
            while (Events.TryTake(out next, Max(deadline - DateTime.Now)))
            {
                if (next == expected)
                {
                    return true;
                }
                // SidRequested and Reconnecting are steps on the way to an outcome and are
                // skipped; any other event ends the wait. For example, Await("Connected") over
                // SidRequested then ConnectFailed returns false.
                if (next != "SidRequested" && next != "Reconnecting")
                {
                    return false;
                }
            }
            return false;
        }

        public IBasicParameter Parameter(string name)
        {
            // Looks up the descriptor by its namespaced name, such as "Cal.Speed", and throws if
            // the SID does not hold it.
            var descriptor = (ParameterDescriptor)Sid.ParameterDescriptors[new ParameterName(name)];
            return _parameterBuilder.Parameter(descriptor, Session, null);
        }

        public IArrayParameter ArrayParameter(string name)
        {
            var descriptor = (ParameterDescriptor)Sid.ArrayDescriptors[new ParameterName(name)];
            return _parameterBuilder.ArrayParameter(descriptor, Session, null);
        }

        /// <summary>Reads the parameter from the device; its value, or null when the read failed.</summary>
        public TextValue Read(IBasicOrArrayParameter parameter)
        {
            // Subscribing without an immediate callback makes only the value from this read end
            // the wait. The handler is declared before it is assigned, so it can unsubscribe
            // itself. It reports true whether or not the read worked; IsValued decides afterwards.
            Call<bool>(done =>
            {
                Action<IUpdateValue> updated = null;
                updated = p =>
                {
                    parameter.ValueUpdated -= updated;
                    done(true);
                };
                parameter.SubscribeValueUpdatedNoImmediateCallback(updated);
                parameter.UpdateValue();
            });
            // IsValued and TextValue are read on the loop thread, like every other session access.
            return Run(() => parameter.IsValued ? parameter.TextValue : null);
        }

        /// <summary>Starts work on the session's thread and waits until it calls back.</summary>
        public T Call<T>(Action<Action<T>> start)
        {
            // TrySetResult keeps a second callback from throwing.
            var result = new TaskCompletionSource<T>();
            Run(() => start(value => result.TrySetResult(value)));
            // The wait happens on the caller's thread, leaving the loop free to deliver a posted
            // callback. Called from the loop thread itself, a posted callback could not run before
            // the time-out.
            if (!result.Task.Wait(Patience))
            {
                throw new TimeoutException("No answer within " + Patience + ".");
            }
            return result.Task.Result;
        }

        public T Run<T>(Func<T> work) => Context.Run(work);

        public void Run(Action work) => Context.Run(work);

        public void Dispose()
        {
            // The session is disposed before the CAN network and the slave it talks to.
            if (Session != null)
            {
                Run(() => Session.Dispose());
            }
            if (_canNetwork != null)
            {
                Run(() => _canNetwork.Dispose());
                _canChannelBuilder.Unregister();
                _canPort.Dispose();
            }
            Slave.Dispose();
            // File.Delete does not throw for a missing file, so this also works when no SID was
            // ever written.
            File.Delete(_sidPath);
        }

        private static TimeSpan Max(TimeSpan span) => span < TimeSpan.Zero ? TimeSpan.Zero : span;

        /// <summary>A SID for the stand-in's application, as the SID builder writes it.</summary>
        private void WriteSid()
        {
            // The address constants are inserted as decimal text. Curve is 12 signed 16-bit
            // values, 24 bytes. The identifier is the one the CAN test expects as the session's
            // application id.
            string xml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""MyApp Version-1"" Identifier=""MyApp_1.0"">
  <Namespace Name=""Cal"">
    <DataItem Name=""Speed"" Access=""ReadWrite"">
      <Integer Size=""16"" IsSigned=""true"" />
      <CommunicationProperties XcpAddress=""" + Speed + @""" />
    </DataItem>
    <DataItem Name=""Curve"" Access=""ReadWrite"">
      <Array Size=""12""><Integer Size=""16"" IsSigned=""true"" /></Array>
      <CommunicationProperties XcpAddress=""" + Curve + @""" />
    </DataItem>
    <DataItem Name=""Version"" Access=""ReadWrite"">
      <Integer Size=""16"" IsSigned=""false"" />
      <CommunicationProperties XcpAddress=""" + Version + @""" />
    </DataItem>
  </Namespace>
  <Namespace Name=""Events"">
    <EventStatus Name=""Alarms"">
      <CommunicationProperties XcpAddress=""" + EventList + @""" />
      <StateCommunicationProperties XcpAddress=""" + EventState + @""" />
      <Attribute Name=""Identifier"" IsConst=""False""><Integer Size=""16"" IsSigned=""false"" /></Attribute>
      <Attribute Name=""Severity"" IsConst=""True""><Integer Size=""8"" IsSigned=""false"" /></Attribute>
      <Attribute Name=""Occurrences"" IsConst=""False""><Integer Size=""16"" IsSigned=""false"" /></Attribute>
      <Event Identifier=""11""><Constant>3</Constant><Description>Overspeed</Description></Event>
      <Event Identifier=""12""><Constant>1</Constant><Description>Low oil</Description></Event>
    </EventStatus>
  </Namespace>
</ServiceInterfaceDefinition>";
            // Saved in the formatted, gzip-compressed form that SidDocument loads.
            FormattedFile.Write(_sidPath, xml);
        }
    }
}
