/*
 * Holds the TCP/IP network's settings and serializes them with Json.NET, which writes only the
 * four private fields marked for it. Device lists are kept per protocol in two dictionaries, keyed
 * by the selected protocol's text. A change through SelectedProtocol or either device-list setter
 * raises NetworkPropertyChanged, an event that is itself not serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obtanix.DataAccess;

namespace Obtanix.Tcp
{
    /// <summary>
    /// The settings of the TCP/IP network: the protocols offered, the one selected, and per
    /// protocol the devices last used (offered to the user) and last connected (connected to).
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public partial class NetworkProperties : INetworkProperties
    {
        /// <summary>A device by host name or address and port, with an optional name for display.</summary>
        [Serializable, JsonObject(MemberSerialization.OptIn)]
        public partial class DeviceIdentifier : IEquatable<DeviceIdentifier>
        {
            [JsonConstructor]
            public DeviceIdentifier(string host, int port)
            {
                Host = host;
                Port = port;
            }

            [JsonProperty(PropertyName = "Host")]
            public string Host { get; private set; }

            [JsonProperty(PropertyName = "Port")]
            public int Port { get; private set; }

            [JsonProperty(PropertyName = "Alias")]
            public string Alias { get; set; }

            public bool Equals(DeviceIdentifier other)
            {
                // Hosts compare ignoring case, so "Plc1" on port 502 equals "PLC1" on port 502;
                // Alias takes no part.
                return other != null && string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase) && Port == other.Port;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as DeviceIdentifier);
            }

            public override int GetHashCode()
            {
                // The host is lower-cased before hashing so that identifiers equal up to case hash
                // alike; a null host hashes like the empty string.
                return (Host ?? string.Empty).ToLowerInvariant().GetHashCode() ^ Port;
            }

            /// <summary>The host: the sessions' identifier, which the factories look up by host.</summary>
            public override string ToString()
            {
                return Host;
            }
        }

        /// <summary>
        /// TypeNameHandling.Auto writes each factory's concrete type, so the interface array can be
        /// rebuilt when read back.
        /// </summary>
        [JsonProperty(PropertyName = "Protocols", TypeNameHandling = TypeNameHandling.Auto)]
        private ITcpApplicationProtocolFactory[] _protocols;

        [JsonProperty(PropertyName = "SelectedProtocolIndex")]
        private int _selectedProtocolIndex;

        [JsonProperty(PropertyName = "LastUsedDeviceIds")]
        private Dictionary<string, DeviceIdentifier[]> _lastUsedDeviceIds = new Dictionary<string, DeviceIdentifier[]>();

        [JsonProperty(PropertyName = "LastConnectedDeviceIds")]
        private Dictionary<string, DeviceIdentifier[]> _lastConnectedDeviceIds = new Dictionary<string, DeviceIdentifier[]>();

        /// <summary>
        /// Used by Json.NET when reading; the field initializers still give both dictionaries
        /// empty.
        /// </summary>
        [JsonConstructor]
        private NetworkProperties()
        {
        }

        /// <summary>The first protocol is selected.</summary>
        public NetworkProperties(ITcpApplicationProtocolFactory[] protocols)
        {
            _protocols = protocols ?? new ITcpApplicationProtocolFactory[0];
        }

        [field: NonSerialized]
        public event Action NetworkPropertyChanged;

        public ITcpApplicationProtocolFactory[] Protocols => _protocols;

        /// <summary>The selected protocol; selecting one that is not offered is ignored.</summary>
        public ITcpApplicationProtocolFactory SelectedProtocol
        {
            // The stored index is clamped into range: with three protocols an index of 5 selects
            // the third, and -1 selects the first.
            get { return _protocols.Length == 0 ? null : _protocols[Math.Min(Math.Max(_selectedProtocolIndex, 0), _protocols.Length - 1)]; }
            set
            {
                // A value not in the array gives -1 and is ignored, as is choosing the current
                // protocol again; neither raises the event.
                int index = Array.IndexOf(_protocols, value);
                if (index < 0 || index == _selectedProtocolIndex)
                {
                    return;
                }
                _selectedProtocolIndex = index;
                NetworkPropertyChanged?.Invoke();
            }
        }

        public DeviceIdentifier[] LastUsedDeviceIdsForSelectedProtocol
        {
            get { return Get(_lastUsedDeviceIds); }
            set { Set(_lastUsedDeviceIds, value); }
        }

        public DeviceIdentifier[] LastConnectedDeviceIdsForSelectedProtocol
        {
            get { return Get(_lastConnectedDeviceIds); }
            set { Set(_lastConnectedDeviceIds, value); }
        }

        public bool AreValid => SelectedProtocol != null;

        public bool CanScanForDevices => SelectedProtocol != null && SelectedProtocol.CanScanForDevices;

        /// <summary>
        /// Because lists are keyed by the protocol's ToString text, two protocols with the same
        /// text share their device lists.
        /// </summary>
        private string SelectedKey => SelectedProtocol == null ? string.Empty : SelectedProtocol.ToString();

        private DeviceIdentifier[] Get(Dictionary<string, DeviceIdentifier[]> table)
        {
            DeviceIdentifier[] ids;
            // A protocol with no stored list gets a new empty array, never null.
            return table.TryGetValue(SelectedKey, out ids) ? ids : new DeviceIdentifier[0];
        }

        private void Set(Dictionary<string, DeviceIdentifier[]> table, DeviceIdentifier[] ids)
        {
            // The array is copied, so later changes to the caller's array do not reach the stored
            // list; null stores an empty list.
            table[SelectedKey] = (ids ?? new DeviceIdentifier[0]).ToArray();
            NetworkPropertyChanged?.Invoke();
        }
    }
}
