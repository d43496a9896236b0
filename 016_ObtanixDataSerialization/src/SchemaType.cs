namespace Obtanix.DataSerialization
{
    public enum SchemaType
    {
        BaseTypes,
        ToolUserOptions,
        ToolDeveloperOptions,
        DataLogOptions,
        SettingsFile,
        ToolDocument
    }

    public enum SerializationEngineType
    {
        Binary,
        Json
    }
}
