/*
 * Holds the XCP on CAN setting of one device, its command and response CAN identifier pair, in a
 * form that both Json.NET and binary serialization can store. Only members marked JsonProperty are
 * serialized, so the DeviceId pair is all that is saved. The DeviceId setter raises
 * PropertyChanged only when the new pair differs by value. DeepCopy builds its result through the
 * copy constructor.
 */
using System;
using Newtonsoft.Json;
using Obtanix.DataAccess;

namespace Obtanix.Can
{
    /// <summary>
    /// XCP on CAN settings: the CAN identifiers on which the device takes commands and answers.
    /// Valid once a device identifier is set.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Serializable]
    public class XcpProtocolProperties : IProtocolProperties
    {
        /// <summary>The command (tool to device) and response (device to tool) identifiers of one device.</summary>
        [JsonObject(MemberSerialization.OptIn), Serializable]
        public class DeviceIdentifier : IEquatable<DeviceIdentifier>
        {
            [JsonConstructor]
            public DeviceIdentifier(CanIdentifier commandId, CanIdentifier responseId)
            {
                CommandId = commandId;
                ResponseId = responseId;
            }

            [JsonProperty(PropertyName = "CommandId")]
            public CanIdentifier CommandId { get; private set; }

            [JsonProperty(PropertyName = "ResponseId")]
            public CanIdentifier ResponseId { get; private set; }

            public bool Equals(DeviceIdentifier other)
            {
                return other != null && Equals(CommandId, other.CommandId) && Equals(ResponseId, other.ResponseId);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as DeviceIdentifier);
            }

            public override int GetHashCode()
            {
                // The response hash is shifted one bit before the XOR, so swapping command and
                // response usually changes the hash; a plain XOR would not.
                return (CommandId?.GetHashCode() ?? 0) ^ ((ResponseId?.GetHashCode() ?? 0) << 1);
            }

            /// <summary>For example "7E0/7E8".</summary>
            public override string ToString()
            {
                // A null identifier adds nothing to the text, giving for example "7E0/".
                return CommandId + "/" + ResponseId;
            }
        }

        internal const string Name = "XCP";

        DeviceIdentifier _deviceId;

        /// <summary>
        /// The event is not serialized, and the copy constructor does not take its handlers, so a
        /// copy starts with none.
        /// </summary>
        [field: NonSerialized]
        public event Action PropertyChanged;

        [JsonConstructor]
        public XcpProtocolProperties()
        {
        }

        public XcpProtocolProperties(DeviceIdentifier deviceId)
        {
            _deviceId = deviceId;
        }

        public XcpProtocolProperties(XcpProtocolProperties otherProtocolProperties)
        {
            // The copy shares the DeviceIdentifier instance, whose properties have private
            // setters.
            _deviceId = otherProtocolProperties.DeviceId;
        }

        [JsonProperty(PropertyName = "DeviceId")]
        public DeviceIdentifier DeviceId
        {
            get { return _deviceId; }
            set
            {
                // object.Equals handles null on either side and then compares by value, so
                // assigning an equal pair raises no event.
                if (!Equals(_deviceId, value))
                {
                    _deviceId = value;
                    PropertyChanged?.Invoke();
                }
            }
        }

        public bool AreValid
        {
            get { return _deviceId != null && _deviceId.CommandId != null && _deviceId.ResponseId != null; }
        }

        public bool SupportsMultipleConnections
        {
            get { return true; }
        }

        public bool SupportsLoadingApplication
        {
            get { return true; }
        }

        public IProtocolProperties DeepCopy()
        {
            return new XcpProtocolProperties(this);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
