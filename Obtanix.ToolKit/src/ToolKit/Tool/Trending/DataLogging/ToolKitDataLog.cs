using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// The data log of a tool's trend chart, saved with the tool: the parameters it records, the
    /// buffer provider and the log file.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ToolKitDataLog : DataLogBase
    {
        public ToolKitDataLog(DataLogBufferProvider dataLogBufferProvider)
            : base(dataLogBufferProvider)
        {
        }

        [JsonConstructor]
        protected ToolKitDataLog()
        {
        }

        protected ToolKitDataLog(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
