namespace Obtanix.SidBuilder.Specification.Descriptors
{
    /// <summary>
    /// Type of the specification document's header field. The document reads and writes its
    /// header through SidAttributesDescriptor, so this type has no members.
    /// </summary>
    internal class XmlHeaderDescriptor
    {
    }
}
