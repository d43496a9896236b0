namespace Obtanix.ToolKit.Tool.Serialization
{
    /// <summary>
    /// A node that is written to a tool file only while IncludeInSerialization is true (for
    /// example help information that holds nothing).
    /// </summary>
    public interface IConditionalSerializable
    {
        bool IncludeInSerialization { get; }
    }
}
