namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Reported each time a file of a data log source has been opened: how many files the whole
    /// operation opens, and the source the file belongs to.
    /// </summary>
    public class OpenDataLogSourceProgressInfo
    {
        public OpenDataLogSourceProgressInfo(int fileCount, string dataLogSourceName)
        {
            FileCount = fileCount;
            DataLogSourceName = dataLogSourceName;
        }

        /// <summary>
        /// The number of files the operation opens.
        /// </summary>
        public int FileCount { get; }

        /// <summary>
        /// The name of the source the file was opened for.
        /// </summary>
        public string DataLogSourceName { get; }
    }
}
