/*
 * Holds four string constants. Each value equals the constant's name without the JsonPropertyName
 * suffix, for example "IndexHelpInformation".
 */
namespace Obtanix.ToolKitCore.Tool.Serialization
{
    internal static class JsonPropertyNames
    {
        internal const string IndexHelpInformationJsonPropertyName = "IndexHelpInformation";

        internal const string OutputHelpInformationJsonPropertyName = "OutputHelpInformation";

        internal const string HorizontalIndexHelpInformationJsonPropertyName = "HorizontalIndexHelpInformation";

        internal const string VerticalIndexHelpInformationJsonPropertyName = "VerticalIndexHelpInformation";
    }
}
