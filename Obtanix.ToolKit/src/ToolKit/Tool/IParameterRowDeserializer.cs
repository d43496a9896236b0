namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row of a saved layout, read from the fields of an older file version (see EnumRowDeserializer).
    /// No caller reads a row through this interface, so it declares no members.
    /// </summary>
    public interface IParameterRowDeserializer
    {
    }
}
