/*
 * Aliases share values with earlier members, so a name lookup by value returns the first declared
 * name; for example, User resolves to ToolUserOptions and PreM4568 resolves to Binary.
 */
namespace Obtanix.DataSerialization
{
    public enum SchemaType
    {
        BaseTypes,
        ToolUserOptions,
        ToolDeveloperOptions,
        DataLogOptions,
        SettingsFile,
        ToolDocument,
        Developer = ToolDeveloperOptions,
        User = ToolUserOptions,
        DataLog = DataLogOptions
    }

    public enum SerializationEngineType
    {
        Binary,
        Json,
        PreM4568 = Binary,
        M4568Plus = Json,
        EngineFormat = Json
    }
}
