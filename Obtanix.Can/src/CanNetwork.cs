/*
 * Represents one CAN interface as a network. It loads and saves the user's bus settings under the
 * channel identifier. On connect it opens a channel and hands it to the first application protocol
 * factory compatible with the selected protocol, and that factory builds the sessions.
 * NetworkProperties holds the baud-rate modes, the CAN FD flags and a list of protocol settings
 * with one selected, and raises NetworkPropertyChanged on edits. CanNetwork saves the settings on
 * each such change and reloads them when the store reports changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Utility;

namespace Obtanix.Can
{
    public class CanNetwork : NetworkBase
    {
        /// <summary>
        /// Settings for one CAN network. Edits to the baud-rate modes, FD flags and selected
        /// protocol are reported through NetworkPropertyChanged. So are edits inside the selected
        /// protocol, when this instance has subscribed to it.
        /// </summary>
        [Serializable, JsonObject(MemberSerialization.OptIn)]
        public class NetworkProperties : ISerializable, INetworkProperties
        {
            /// <summary>
            /// Marking the backing field NonSerialized keeps subscribers out of binary
            /// serialization, so a deserialized instance starts with no handlers.
            /// </summary>
            [ field: NonSerialized ]
            public event Action NetworkPropertyChanged;

            private void SignalNetworkPropertyChanged()
            {
                NetworkPropertyChanged?.Invoke();
            }
            

            [JsonProperty(PropertyName = "Protocols")]
            private IProtocolProperties[] _protocols;
            /// <summary>
            /// Not written by Json.NET. The JSON constructor rebuilds the selection from
            /// SelectedProtocolIndex instead.
            /// </summary>
            private IProtocolProperties _currentProtocol;

            /// <summary>
            /// Neither serializer stores this flag. CanNetwork sets it from its channel builder
            /// after loading.
            /// </summary>
            private bool _supportsCanFd;

            [JsonProperty(PropertyName = "BaudRateMode"), JsonConverter(typeof(StringEnumConverter))]
            private BaudRateMode _baudRateMode;

            [JsonProperty(PropertyName = "SelectedProtocolIndex")]
            private int _selectedProtocolIndex;

            [JsonProperty(PropertyName = "IsCanFd")]
            private bool _isCanFd;

            [JsonProperty(PropertyName = "ArbitrationBaudRate"), JsonConverter(typeof(StringEnumConverter))]
            private ArbitrationBaudRateMode _arbitrationBaudRate;

            [JsonProperty(PropertyName = "DataBaudRate"), JsonConverter(typeof(StringEnumConverter))]
            private DataBaudRateMode _dataBaudRate;

            public NetworkProperties(BaudRateMode baudRateMode, ArbitrationBaudRateMode arbitrationBaudRate, DataBaudRateMode dataBaudRate, IProtocolProperties[] protocols, IProtocolProperties currentProtocol)
            {
                // The property setters raise NetworkPropertyChanged here, but no handler can be
                // attached yet during construction.
                CurrentBaudRate = baudRateMode;
                ArbitrationBaudRate = arbitrationBaudRate;
                DataBaudRate = dataBaudRate;
                _protocols = protocols;
                _currentProtocol = currentProtocol;
                // Forwards edits inside the selected protocol, such as a changed timeout, as
                // network property changes. The CurrentProtocol setter moves this subscription
                // when the selection changes.
                _currentProtocol.PropertyChanged += SignalNetworkPropertyChanged;
            }

            /// <summary>
            /// Selects the first entry, so protocols must contain at least one element.
            /// </summary>
            public NetworkProperties(BaudRateMode baudRateMode, ArbitrationBaudRateMode arbitrationBaudRate, DataBaudRateMode dataBaudRate, IProtocolProperties[] protocols)
                : this(baudRateMode, arbitrationBaudRate, dataBaudRate, protocols, protocols[0])
            {
            }

            [JsonConstructor]
            public NetworkProperties(BaudRateMode baudRateMode, ArbitrationBaudRateMode arbitrationBaudRate, DataBaudRateMode dataBaudRate, IProtocolProperties[] protocols, int selectedProtocolIndex)
            {
                _baudRateMode = baudRateMode;
                _arbitrationBaudRate = arbitrationBaudRate;
                _dataBaudRate = dataBaudRate;
                _protocols = protocols;
                _selectedProtocolIndex = selectedProtocolIndex;
                // Rebuilds the selected protocol from the stored index; an index outside the array
                // throws.
                _currentProtocol = _protocols[selectedProtocolIndex];
            }

            public NetworkProperties(NetworkProperties otherNetworkProperties)
            {
                CurrentBaudRate = otherNetworkProperties.CurrentBaudRate;
                ArbitrationBaudRate = otherNetworkProperties.ArbitrationBaudRate;
                DataBaudRate = otherNetworkProperties.DataBaudRate;
                // The protocol list is rebuilt from DeepCopy results. The selection therefore has
                // to be found again among the copies rather than reusing the source's selected
                // object.
                _protocols = otherNetworkProperties.Protocols.Select(x => x.DeepCopy()).ToArray();
                var otherNetworkCurrentProtocolName = otherNetworkProperties?.CurrentProtocol?.ToString();
                // Keep the protocol the user selected
                if (otherNetworkCurrentProtocolName != null)
                    _currentProtocol = _protocols.Where(x => x.ToString().Equals(otherNetworkCurrentProtocolName)).FirstOrDefault();
                else
                    _currentProtocol = _protocols.FirstOrDefault();
                // _currentProtocol is one of the array's elements here, so the index search finds
                // its position.
                _selectedProtocolIndex = Array.FindIndex(_protocols, item => item.Equals(_currentProtocol));
                _currentProtocol.PropertyChanged += SignalNetworkPropertyChanged;
            }

            public NetworkProperties(SerializationInfo info, StreamingContext context)
            {
                // The FD-related entries are each read only when present; a missing entry leaves
                // the field at its default value.
                _baudRateMode = (BaudRateMode)info.GetValue("_baudRateMode", typeof(BaudRateMode));

                if (info.Exists("_arbitrationBaudRate"))
                {
                    _arbitrationBaudRate = (ArbitrationBaudRateMode)info.GetValue("_arbitrationBaudRate", typeof(ArbitrationBaudRateMode));
                }

                if (info.Exists("_dataBaudRate"))
                {
                    _dataBaudRate = (DataBaudRateMode)info.GetValue("_dataBaudRate", typeof(DataBaudRateMode));
                }

                if (info.Exists("_isCanFd"))
                {
                    _isCanFd = info.GetBoolean("_isCanFd");
                }

                // Data with a millisecond timeout entry instead of protocol entries becomes
                // CANopen settings with that timeout, followed by default XCP settings. For
                // example, a stored 2000 becomes a 2-second timeout, selected at index 0.
                if (info.Exists("_timeoutMilliseconds"))
                {
                    var timeoutSeconds = TimeSpan.FromMilliseconds(info.GetInt32("_timeoutMilliseconds"));
                    _currentProtocol = new CanOpenProtocolProperties(timeoutSeconds);
                    _protocols = new IProtocolProperties[2];
                    _protocols[0] = CurrentProtocol;
                    _protocols[1] = new XcpProtocolProperties();
                }
                else
                {
                    _currentProtocol = (IProtocolProperties)info.GetValue("_currentProtocol", typeof(IProtocolProperties));
                    _protocols = (IProtocolProperties[])info.GetValue("_protocols", typeof(IProtocolProperties[]));
                    // A stored list whose length is not two is replaced by the stored selection
                    // followed by default XCP settings. The search below then finds the selection
                    // at index 0.
                    if (_protocols.Length != 2)
                    {
                        var list = new List<IProtocolProperties>();
                        list.Add(_currentProtocol);
                        list.Add(new XcpProtocolProperties());
                        _protocols = list.ToArray();
                    }
                }
                _selectedProtocolIndex = Array.FindIndex(_protocols, item => item.Equals(_currentProtocol));
                _currentProtocol.PropertyChanged += SignalNetworkPropertyChanged;
            }

            /// <summary>
            /// Uses the entry names the deserializing constructor reads. No timeout entry is
            /// written, so reloading takes the protocol-list branch. SupportsCanFd is not stored.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("_baudRateMode", _baudRateMode);
                info.AddValue("_arbitrationBaudRate", _arbitrationBaudRate);
                info.AddValue("_dataBaudRate", _dataBaudRate);
                info.AddValue("_currentProtocol", CurrentProtocol);
                info.AddValue("_protocols", _protocols);
                info.AddValue("_isCanFd", _isCanFd);
            }

            #region INetworkProperties implementation

            public BaudRateMode CurrentBaudRate
            {
                get { return _baudRateMode; }
                set
                {
                    // Notifies only on a real change, so assigning the current value again does
                    // not trigger a save. ArbitrationBaudRate and DataBaudRate follow the same
                    // rule.
                    if (_baudRateMode != value)
                    {
                        _baudRateMode = value;
                        SignalNetworkPropertyChanged();
                    }
                }
            }

            public ArbitrationBaudRateMode ArbitrationBaudRate
            {
                get { return _arbitrationBaudRate; }
                set
                {
                    if (_arbitrationBaudRate != value)
                    {
                        _arbitrationBaudRate = value;
                        SignalNetworkPropertyChanged();
                    }
                }
            }

            public DataBaudRateMode DataBaudRate
            {
                get { return _dataBaudRate; }
                set
                {
                    if (_dataBaudRate != value)
                    {
                        _dataBaudRate = value;
                        SignalNetworkPropertyChanged();
                    }
                }
            }

            public bool IsCanFd
            {
                get { return _isCanFd; }
                set
                {
                    if (_isCanFd != value)
                    {
                        _isCanFd = value;
                    }
                    SignalNetworkPropertyChanged();
                }
            }

            public bool SupportsCanFd
            {
                get { return _supportsCanFd; }
                set
                {
                    _supportsCanFd = value;
                    SignalNetworkPropertyChanged();
                }
            }

            public bool AreValid
            {
                // Checks only the selected protocol and that the baud-rate mode is a defined enum
                // value; the arbitration and data rates are not checked.
                get { return (CurrentProtocol.AreValid &&
                    Enum.IsDefined(typeof(BaudRateMode), CurrentBaudRate)); }
            }

            public IProtocolProperties CurrentProtocol
            {
                get { return _currentProtocol; }
                set
                {
                    if (value != null)
                    {
                        // Moves the change subscription from the old selection to the new one. The
                        // index is then looked up by Equals against the list, and a value not in
                        // the list gives -1.
                        _currentProtocol.PropertyChanged -= SignalNetworkPropertyChanged;
                        _currentProtocol = value;
                        _selectedProtocolIndex = Array.FindIndex(_protocols, item => item.Equals(value));
                        _currentProtocol.PropertyChanged += SignalNetworkPropertyChanged;
                    }
                    SignalNetworkPropertyChanged();
                }
            }

            public IProtocolProperties[] Protocols
            {
                get { return _protocols; }
            }

            public bool CanScanForDevices
            {
                get { return false; }
            }

            #endregion
        }

        public CanNetwork(ICanChannelBuilder channelBuilder, INetworkPropertiesStore propertiesStore, ICanApplicationProtocolFactory[] applicationProtocolFactories)
            : base(new ParameterDocumentBuilder(), propertiesStore)
        {
            _channelBuilder = channelBuilder;

            _applicationProtocolFactories = applicationProtocolFactories;

            // CANopen comes first, so a network without stored settings starts with CANopen
            // selected and a 1.5-second timeout.
            IProtocolProperties[] protocols = new IProtocolProperties[]
            {
                new CanOpenProtocolProperties(CanOpenProtocolProperties.DefaultTimeOutTime),
                new XcpProtocolProperties()
            };

            _defaultProperties = new NetworkProperties(BaudRateMode.AutoDetection, ArbitrationBaudRateMode.AutoDetection, DataBaudRateMode.Baud_8MBit, protocols);

            // Settings are keyed by ToString, which is the channel identifier, and the defaults
            // are passed along as the fallback. The cast requires the store to return a
            // NetworkProperties instance.
            _properties = (NetworkProperties)NetworkPropertiesStore.GetNetworkProperties(ToString(), _defaultProperties);
            // This is set before subscribing below, so its change notification does not cause a
            // save during construction.
            _properties.SupportsCanFd = _channelBuilder.SupportsCanFd;

            _properties.NetworkPropertyChanged += Properties_PropertyChanged;
            // Store-wide change notifications make this network reload its own entry (see
            // NetworkPropertiesChanged).
            NetworkPropertiesStore.NetworkPropertiesChanged += NetworkPropertiesChanged;
        }

        public override void Dispose()
        {
            base.Dispose();

            // Both handlers are removed so neither the settings object nor the store keeps calling
            // into this network after disposal.
            _properties.NetworkPropertyChanged -= Properties_PropertyChanged;
            NetworkPropertiesStore.NetworkPropertiesChanged -= NetworkPropertiesChanged;
        }

        static public INetwork[] CreateNetworks(INetworkPropertiesStore propertiesStore, ICanApplicationProtocolFactory[] applicationProtocolFactories, bool allowKvaserNetworksRefresh)
        {
            var channelBuilders = new List<ICanChannelBuilder>();

            channelBuilders.AddRange(RP1210.Rp1210CanChannelBuilder.CreateChannelBuilders());

            channelBuilders.AddRange(Kvaser.KvaserCanChannelBuilder.CreateChannelBuilders(allowKvaserNetworksRefresh));
            // When a source's driver library is missing, that source simply contributes no
            // builders. A library that fails to load is logged and skipped too. Either way the
            // remaining sources still produce networks.
            try
            {
                channelBuilders.AddRange(Ixxat.IxxatCanChannelBuilder.CreateChannelBuilders());
            }
            catch (System.IO.FileNotFoundException) // No Ixxat installed
            {
            }
            catch (System.BadImageFormatException) //Some dependency is out of date
            {
                Trace.WriteLine("The IXXAT library or one of its dependencies could not be loaded.  Please try installing the latest IXXAT driver software.");
            }
            channelBuilders.AddRange(RegisteredCanChannelBuilders.All);

            var networks = new List<INetwork>();

            channelBuilders.ForEach(channelBuilder =>
            {
                // A failure while building one network is logged and skipped, so the others are
                // still returned.
                try
                {
                    networks.Add(new CanNetwork(channelBuilder, propertiesStore, applicationProtocolFactories));
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e);
                }
            });

            return networks.ToArray();
        }

        public bool SupportsCanFd
        {
            get { return _channelBuilder.SupportsCanFd; }
        }

        private void NetworkPropertiesChanged()
        {
            // The handler moves from the old settings object to the new one. Edits to the
            // discarded object then no longer trigger saves.
            _properties.NetworkPropertyChanged -= Properties_PropertyChanged;

            _properties = (NetworkProperties)NetworkPropertiesStore.GetNetworkProperties(ToString(), _defaultProperties);
            // Reapplied because SupportsCanFd is not persisted, so a freshly loaded object would
            // otherwise hold false.
            _properties.SupportsCanFd = SupportsCanFd;

            _properties.NetworkPropertyChanged += Properties_PropertyChanged;

            SignalPropertyChanged(nameof(Properties));
        }

        /// <summary>
        /// The user changed a setting of this network: it is stored under the network's name.
        /// </summary>
        private void Properties_PropertyChanged()
        {
            // The save key is the same ToString value used when loading, so the next load finds
            // these settings.
            NetworkPropertiesStore.SaveNetworkProperties(ToString(), _properties);
            SignalPropertyChanged(nameof(Properties));
        }

        [Browsable(false)]
        public override INetworkProperties Properties
        {
            get { return _properties; }
        }

        [Browsable(false)]
        public override bool CanConnect
        {
            get
            {
                // Another connection is allowed only when no channel is open, or when the selected
                // protocol supports several connections. CANopen settings always report false for
                // that.
                return (((_channel == null) ||
                        (_properties.CurrentProtocol.SupportsMultipleConnections)));
            }
        }

        public override void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed)
        {
            _connectFailed = connectFailed;
            try
            {
                // The factory is chosen first because the channel builder receives it. An
                // incompatible protocol throws here, before any channel exists.
                SetApplicationProtocolFactory();
                _channel = _channelBuilder.CreateChannel(_applicationProtocolFactory, _properties,
                    connectFailed);
                // Subscribed before sessions are built, so a fatal channel error during building
                // already leads to Disconnect.
                _channel.UnrecoverableError += CanChannelUnrecoverableError;
                // Session building receives callbacks: ConnectRequestFailed for failures, and
                // AddSession and ContainsSession to register sessions with this network.
                _applicationProtocolFactory.BuildSessions(_channel, _properties.CurrentProtocol,
                    interfaceDescriptoinRequired, ConnectRequestFailed, AddSession,
                    ContainsSession);

                SignalStatusChanged();
            }
            catch(Exception e)
            {
                // Failures are posted to the shared synchronization context. ConnectRequestFailed
                // therefore runs later on that context, not inside this call.
                SynchronizationContextProvider.Singleton.Context.Post(state =>
                {
                    ConnectRequestFailed(e);
                }, null);
            }
        }

        void CanChannelUnrecoverableError(string error)
        {
            Trace.WriteLine("CanChannel had an unrecoverable error: " + error);
            Disconnect();
        }

        void SetApplicationProtocolFactory()
        {
            // Factories are tried in array order and the first compatible one wins. It is also
            // handed to the cached parameter document builder, so documents created for this
            // network use its parameter builder and settings saver. The cast requires that builder
            // to be this assembly's ParameterDocumentBuilder.
            foreach (var protocolFactory in _applicationProtocolFactories)
            {
                if (protocolFactory.IsCompatible(_properties.CurrentProtocol))
                {
                    _applicationProtocolFactory = protocolFactory;
                    ((ParameterDocumentBuilder)ParameterDocumentCache.ParameterDocumentBuilder).ApplicationProtocolFactory = protocolFactory;
                    return;
                }
            }
            // Thrown inside Connect's try block, so it reaches ConnectRequestFailed like any other
            // connect failure.
            throw new Exception("No compatible protocols found for: " + _properties.CurrentProtocol.ToString());
        }

        private void ConnectRequestFailed(Exception e)
        {
            // Returns early after disposal, because a posted failure can arrive after the network
            // is gone.
            if (IsDisposed)
                return;

            // The identifier is read before CleanUp clears _channel.
            string channelInterfaceIdentifer = ((_channel == null) ? string.Empty : _channel.Identifier);
            Trace.WriteLine("Failed to configure bus " + channelInterfaceIdentifer);
            Trace.WriteLine(e);
            // The caller's callback receives a fixed "CAN device" label and is posted to the
            // synchronization context. The teardown and status events below run immediately,
            // before that callback.
            SynchronizationContextProvider.Singleton.Context.Post(state =>
            {
                _connectFailed("CAN device");
            }, null);
            CleanUp();
            SignalStatusChanged();
            SignalDisconnected();
        }

        void CleanUp()
        {
            if (_channel != null)
            {
                // Unsubscribing before Dispose stops a late unrecoverable error from calling
                // Disconnect again. Clearing _channel makes CanConnect true and makes repeated
                // CleanUp calls do nothing.
                _channel.UnrecoverableError -= CanChannelUnrecoverableError;
                _channel.Dispose();
                _channel = null;
            }
        }

        public override void Disconnect()
        {
            Disconnect(Sessions);
        }

        public override void Disconnect(ISession[] sessions)
        {
            CleanUp();
            // Pending session building is aborted only when no session has been added yet.
            if (_applicationProtocolFactory != null && Sessions.Length == 0)
                _applicationProtocolFactory.AbortBuildingSessions();
            base.Disconnect(Sessions);
        }

        public override bool IsSingleDeviceNetwork
        {
            get { return false; }
        }

        public override IParameterPollingGroup CreatePollingGroup()
        {
            return new ParameterPollingGroup();
        }

        public override IParameterPollingGroupProvider CreatePollingGroupProvider()
        {
            return new ParameterPollingGroupProvider();
        }

        public override IApplicationProtocolFactory ApplicationProtocolFactory
        {
            get { return _applicationProtocolFactory; }
        }

        protected override void SessionDisposed(ISession session)
        {
            // Any disposed session triggers a full Disconnect, which closes the channel shared by
            // every session.
            Disconnect();
        }

        public override string ToString()
        {
            // The channel identifier also serves as the key for stored settings.
            return _channelBuilder.CanChannelIdentifier;
        }

        public override string TelemetryName
        {
            // For example, this gives "CAN-FD - " followed by the channel identifier when FD is
            // enabled in the settings.
            get { return NetworkType + " - " + _channelBuilder.CanChannelIdentifier; }
        }

        #region Backing fields

        ICanChannel _channel;
        readonly ICanChannelBuilder _channelBuilder;
        Action<string> _connectFailed;
        readonly ICanApplicationProtocolFactory[] _applicationProtocolFactories;
        ICanApplicationProtocolFactory _applicationProtocolFactory;

        NetworkProperties _defaultProperties;
        NetworkProperties _properties;

        #endregion

        private string NetworkType
        {
            get
            {
                // Falls back to "CAN" when the settings are not loaded yet.
                if (_properties == null || !_properties.IsCanFd)
                    return "CAN";
                else
                    return "CAN-FD";
            }
        }
    }
}
