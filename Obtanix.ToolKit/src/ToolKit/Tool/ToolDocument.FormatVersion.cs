namespace Obtanix.ToolKit.Tool
{
    public partial class ToolDocument
    {
        /// <summary>
        /// The format version of the file the tool was read from (the current version for a new
        /// tool, and once the tool is saved).
        /// </summary>
        public int FormatVersion { get; private set; } = CurrentVersion;
    }
}
