using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Servlink over one serial port of the shared serial host: one network per port the host
    /// offers, with the baud rate in its properties (kept in the store under the port's name).
    /// Connecting builds a session to the one device on the port (see Serial.ConnectionBuilder),
    /// with the same session, requests and parameters as Servlink over TCP. It fails once the host
    /// has closed.
    /// </summary>
    public class ServlinkSerialNetwork : NetworkBase
    {
        public class NetworkProperties : INetworkProperties
        {
            private BaudRateMode _baudRateMode = BaudRateMode.AutoDetection;

            public event Action NetworkPropertyChanged;

            public BaudRateMode BaudRateMode
            {
                get { return _baudRateMode; }
                set
                {
                    _baudRateMode = value;
                    NetworkPropertyChanged?.Invoke();
                }
            }

            public bool AreValid => true;

            public bool CanScanForDevices => false;
        }

        private readonly string _portName;
        private readonly SharedSerialClient _client;
        private readonly NetworkProperties _properties;
        private readonly Tcp.ApplicationProtocolFactory _protocol = new Tcp.ApplicationProtocolFactory();

        private ServlinkSerialNetwork(INetworkPropertiesStore propertiesStore, SharedSerialClient client, string portName, ParameterDocumentBuilder documentBuilder)
            : base(documentBuilder, propertiesStore)
        {
            documentBuilder.Protocol = _protocol;
            _client = client;
            _portName = portName;
            _properties = propertiesStore?.GetNetworkProperties(portName, new NetworkProperties()) as NetworkProperties ?? new NetworkProperties();
        }

        /// <summary>One network per port of the client; none without a client.</summary>
        public static IEnumerable<INetwork> CreateNetworks(INetworkPropertiesStore propertiesStore, SharedSerialClient client)
        {
            if (client == null)
            {
                return new INetwork[0];
            }
            return client.PortNames.Select(port => (INetwork)new ServlinkSerialNetwork(propertiesStore, client, port, new ParameterDocumentBuilder())).ToList();
        }

        public override INetworkProperties Properties => _properties;

        public override IApplicationProtocolFactory ApplicationProtocolFactory => _protocol;

        public override bool CanConnect => !_client.IsClosed;

        public override void Connect(bool interfaceDescriptionRequired, Action<string> connectFailed)
        {
            var context = SynchronizationContextProvider.Singleton.Context;
            if (_client.IsClosed)
            {
                context.Post(state => connectFailed?.Invoke(_portName + ": " + SharedSerialHostActivation.HostUnavailableMessage), null);
                return;
            }
            if (ContainsSession(_portName))
            {
                return;
            }
            var connectionBuilder = new ConnectionBuilder(_client, _portName, () => _properties.BaudRateMode,
                port => context.Post(state => connectFailed?.Invoke(port), null), context);
            AddSession(new Session(connectionBuilder, interfaceDescriptionRequired, context));
        }

        public override IParameterPollingGroup CreatePollingGroup()
        {
            return _protocol.CreatePollingGroup();
        }

        public override string ToString()
        {
            return _portName;
        }

        private sealed class ParameterDocumentBuilder : IParameterDocumentBuilder
        {
            /// <summary>The network's protocol, which saves and loads the settings.</summary>
            public Tcp.ApplicationProtocolFactory Protocol { get; set; }

            public IParameterDocument CreateParameterDocument(DataAccess.ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
            {
                return new ParameterDocument(toolDeviceToSpecificationsMap, session, new Servlink.ParameterBuilder(), CreateDeviceSettings, new ChangeStatus());
            }

            /// <summary>The device settings of a document, read from and written to the device through Obtanix.Settings, as over TCP/IP.</summary>
            private IDeviceSettings CreateDeviceSettings(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters,
                IDictionary lookupTableParameters, IDictionary logicManagerParameters, IDictionary structureParameters, ISidDocument sidDocument, DataAccess.ISession session)
            {
                var settingsSaver = new SettingsSaver(parameters.Values, arrayParameters.Values, lookupTableParameters.Values,
                    logicManagerParameters.Values, structureParameters.Values, session, Protocol);
                return new DeviceSettings(parameterDocument, parameters, arrayParameters, lookupTableParameters, logicManagerParameters,
                    structureParameters, sidDocument, settingsSaver);
            }
        }
    }
}
