using System;
using System.Xml;

namespace Obtanix.Sid
{
    /// <summary>
    /// Where a protocol finds a parameter: the Servlink handle, the XCP address and/or the
    /// CANopen multiplexor (index &lt;&lt; 8 | sub-index). In SID files it is an element
    /// (CommunicationProperties by default) with Handle, XcpAddress and CANopenMultiplexor attributes.
    /// </summary>
    [Serializable]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public class CommunicationProperties
    {
        public CommunicationProperties(uint servlinkHandle)
            : this(servlinkHandle, null, null)
        {
        }

        public CommunicationProperties(uint? servlinkHandle, uint? xcpAddress, uint? canOpenMultiplexor)
        {
            ServlinkHandle = servlinkHandle;
            XcpAddress = xcpAddress;
            CANopenMultiplexor = canOpenMultiplexor;
        }

        public uint? ServlinkHandle { get; }

        public uint? XcpAddress { get; }

        public uint? CANopenMultiplexor { get; }

        /// <exception cref="FormatException">An attribute is not an unsigned number.</exception>
        public static CommunicationProperties Parse(XmlNode node)
        {
            return new CommunicationProperties(Read(node, "Handle"), Read(node, "XcpAddress"), Read(node, "CANopenMultiplexor"));
        }

        private static uint? Read(XmlNode node, string name)
        {
            var attribute = node.Attributes?[name];
            return attribute == null ? (uint?)null : XmlConvert.ToUInt32(attribute.Value);
        }

        public void Write(XmlWriter writer)
        {
            Write("CommunicationProperties", writer);
        }

        public void Write(string elementName, XmlWriter writer)
        {
            writer.WriteStartElement(elementName);
            if (ServlinkHandle.HasValue) writer.WriteAttributeString("Handle", XmlConvert.ToString(ServlinkHandle.Value));
            if (XcpAddress.HasValue) writer.WriteAttributeString("XcpAddress", XmlConvert.ToString(XcpAddress.Value));
            if (CANopenMultiplexor.HasValue) writer.WriteAttributeString("CANopenMultiplexor", XmlConvert.ToString(CANopenMultiplexor.Value));
            writer.WriteEndElement();
        }

        public override string ToString()
            => "Handle=" + ServlinkHandle + " XcpAddress=" + XcpAddress + " CANopenMultiplexor=" + CANopenMultiplexor;
    }
}
