using System;
using System.Runtime.Serialization;
using System.Threading;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// A data log read from its file, to be looked at: it logs nothing. Opening it reads the
    /// parameters the file recorded, each of which gets a parameter value log.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ReadOnlyDataLog : DataLogBase
    {
        public ReadOnlyDataLog(DataLogBufferProvider dataLogBufferProvider, string fileName)
            : base(dataLogBufferProvider)
        {
            FileName = fileName;
        }

        [JsonConstructor]
        protected ReadOnlyDataLog()
        {
        }

        protected ReadOnlyDataLog(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// A log read from a file cannot log.
        /// </summary>
        public override bool LoggingEnabled
        {
            get { return false; }
            set
            {
                if (value)
                {
                    throw new InvalidOperationException("A data log opened for reading does not log.");
                }
            }
        }

        /// <summary>
        /// Reads the file; informUser is told of what could not be read (it may be null).
        /// </summary>
        public void Open(CancellationToken cancellationToken, Action<string> informUser)
        {
            UseDataLogBuffer(DataLogBufferProvider.OpenReadOnlyDataLogBuffer(FileName, cancellationToken, informUser));
        }
    }
}
