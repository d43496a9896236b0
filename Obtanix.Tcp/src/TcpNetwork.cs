/*
 * Connects to TCP/IP devices through the selected protocol factory and keeps the network's
 * properties in step with the properties store in both directions. Construction links the private
 * document builder back to the network, loads the stored properties and subscribes to store
 * changes. A local change is saved to the store and reported as a Properties change, while a store
 * change reloads them. Connect hands the last-connected devices to the protocol, which reports
 * sessions through AddSession and failures through ConnectRequestFailed.
 */
using System;
using System.Linq;
using Obtanix.DataAccess;

namespace Obtanix.Tcp
{
    /// <summary>
    /// The TCP/IP network: connects, with the selected protocol, to the devices last connected
    /// for it. Its properties are kept in the store under the network's name.
    /// </summary>
    public partial class TcpNetwork : NetworkBase
    {
        public const string NetworkName = "TCP/IP";

        private readonly ITcpApplicationProtocolFactory[] _applicationProtocolFactories;
        private readonly NetworkProperties _defaultProperties;
        private NetworkProperties _properties;
        private Action<string> _connectFailed;

        public TcpNetwork(INetworkPropertiesStore propertiesStore, ITcpApplicationProtocolFactory[] applicationProtocolFactories)
            : this(propertiesStore, applicationProtocolFactories, new TcpParameterDocumentBuilder())
        {
        }

        private TcpNetwork(INetworkPropertiesStore propertiesStore, ITcpApplicationProtocolFactory[] applicationProtocolFactories, TcpParameterDocumentBuilder documentBuilder)
            : base(documentBuilder, propertiesStore)
        {
            // The builder exists before this network does, since it goes to the base constructor.
            // Its back reference can only be set here, before any document is built.
            documentBuilder.Network = this;
            _applicationProtocolFactories = applicationProtocolFactories;
            // Offers all factories with the first selected; used when the store holds nothing
            // usable for this network.
            _defaultProperties = new NetworkProperties(applicationProtocolFactories);
            LoadProperties();
            NetworkPropertiesStore.NetworkPropertiesChanged += NetworkPropertiesChanged;
        }

        public override INetworkProperties Properties => _properties;

        public override IApplicationProtocolFactory ApplicationProtocolFactory => _properties.SelectedProtocol;

        public override bool IsSingleDeviceNetwork => false;

        public override void Connect(bool interfaceDescriptionRequired, Action<string> connectFailed)
        {
            // Kept for ConnectRequestFailed, which reports each device that fails to connect.
            _connectFailed = connectFailed;
            var protocol = _properties.SelectedProtocol;
            var deviceIds = _properties.LastConnectedDeviceIdsForSelectedProtocol;
            if (protocol == null || deviceIds.Length == 0)
            {
                // Posting reports the failure after Connect returns, on the context's thread,
                // passing the network name instead of a device.
                SynchronizationContextProvider.Singleton.Context.Post(state => connectFailed?.Invoke(NetworkName), null);
                return;
            }
            protocol.BuildSessions(deviceIds, interfaceDescriptionRequired, ConnectRequestFailed, AddSession, ContainsSession);
            SignalStatusChanged();
        }

        public override IParameterPollingGroup CreatePollingGroup()
        {
            // Falls back to the base group when no protocol is selected or the protocol returns
            // none.
            return _properties.SelectedProtocol?.CreatePollingGroup() ?? base.CreatePollingGroup();
        }

        public override void Dispose()
        {
            // Both handlers are removed so that neither the properties object nor the store keeps
            // calling a disposed network.
            _properties.NetworkPropertyChanged -= Properties_PropertyChanged;
            NetworkPropertiesStore.NetworkPropertiesChanged -= NetworkPropertiesChanged;
            base.Dispose();
        }

        public override string ToString()
        {
            return NetworkName;
        }

        private void ConnectRequestFailed(Exception exception, string deviceId)
        {
            System.Diagnostics.Trace.WriteLine("Connecting to " + deviceId + " failed: " + exception?.Message, "Tcp");
            // After disposal a failure is only traced.
            if (!IsDisposed)
            {
                _connectFailed?.Invoke(deviceId);
            }
        }

        /// <summary>The stored properties (else the defaults); only they are listened to for changes.</summary>
        private void LoadProperties()
        {
            // The old object's handler comes off first, so a replaced properties object no longer
            // saves itself to the store.
            if (_properties != null)
            {
                _properties.NetworkPropertyChanged -= Properties_PropertyChanged;
            }
            // Anything from the store that is not a NetworkProperties falls back to the defaults,
            // so _properties is never null.
            _properties = NetworkPropertiesStore.GetNetworkProperties(ToString(), _defaultProperties) as NetworkProperties ?? _defaultProperties;
            _properties.NetworkPropertyChanged += Properties_PropertyChanged;
        }

        /// <summary>The user changed a setting of this network: it is stored under the network's name.</summary>
        private void Properties_PropertyChanged()
        {
            NetworkPropertiesStore.SaveNetworkProperties(ToString(), _properties);
            SignalPropertyChanged(nameof(Properties));
        }

        private void NetworkPropertiesChanged()
        {
            // Reloading replaces the object, so holders of the old Properties object must read it
            // again when this change is signalled.
            LoadProperties();
            SignalPropertyChanged(nameof(Properties));
        }

        /// <summary>Documents over the selected protocol's parameter builder.</summary>
        private sealed class TcpParameterDocumentBuilder : IParameterDocumentBuilder
        {
            public TcpNetwork Network { get; set; }

            public IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
            {
                // The selected protocol's builder is tried first. If it is missing or does not fit
                // the session, the first compatible builder of any factory is used. Failing that,
                // the selected one is kept even though it does not fit, and with no builder at all
                // a NullParameterBuilder is used.
                var protocol = Network._properties.SelectedProtocol;
                var builder = protocol?.ParameterBuilder;
                if (builder == null || !builder.IsCompatibleWithSession(session))
                {
                    builder = Network._applicationProtocolFactories.Select(f => f.ParameterBuilder).FirstOrDefault(b => b != null && b.IsCompatibleWithSession(session)) ?? builder;
                }
                // CreateDeviceSettings goes in as a delegate, so the document builds its device
                // settings through this network later.
                return new ParameterDocument(toolDeviceToSpecificationsMap, session, builder ?? new NullParameterBuilder(), Network.CreateDeviceSettings, new ChangeStatus());
            }
        }
    }
}
