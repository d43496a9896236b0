/*
 * Opens a CSV file path as a read-only data log buffer by creating a CsvDataLogBuffer. It passes
 * null as the buffer's third constructor argument and forwards the cancellation token and the
 * message callback.
 */
using Newtonsoft.Json;
using System;
using System.Threading;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending.TextDataLog
{
    [Serializable]
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CsvDataLogProvider : DataLogBufferProvider
    {
        public CsvDataLogProvider() : base(false)
        {
        }

		public override DataLogBuffer OpenReadOnlyDataLogBuffer(string filePath, CancellationToken cancellationToken, Action<string> informUser)
		{
            return new CsvDataLogBuffer(filePath, cancellationToken, null, informUser);
        }
    }
}
