using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending.BinaryDataLog
{
    /// <summary>
    /// The buffer provider of the tool's own binary data log files (the file-backed buffer with
    /// its block index), as against the CSV logs of <see cref="TextDataLog.CsvDataLogProvider"/>.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class BinaryDataLogBufferProvider : DataLogBufferProvider
    {
        public BinaryDataLogBufferProvider(bool openFromDataLogDirectory)
            : base(openFromDataLogDirectory)
        {
        }

        private BinaryDataLogBufferProvider(SerializationInfo info, StreamingContext context)
            : base(info.GetBoolean("_openFromDataLogDirectory"))
        {
        }
    }
}
