using System;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.ToolKit.Tool.Trending.BinaryDataLog;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// The data log as the data log window reads it: how long it runs, and whether a binary log
    /// file can be shown on its own.
    /// </summary>
    public abstract partial class DataLogBase
    {
        /// <summary>
        /// From the first sample to the latest.
        /// </summary>
        public TimeSpan CurrentTimeSpan => LastUpdateTime - OriginalStartTime;

        /// <summary>
        /// True when the binary log file describes the parameters it holds, so it can be shown
        /// without the tool that wrote it; false for a log of an older version that does not. A
        /// file that cannot be read at all counts as standalone: opening it tells why.
        /// </summary>
        public static bool IsStandalone(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return true;
            }
            try
            {
                using (var buffer = new BinaryDataLogBuffer(fileName, CancellationToken.None, null, openAppend: false))
                {
                    return buffer.DataLogParameterDescriptors.All(descriptor => descriptor.Descriptor != null);
                }
            }
            catch (PartialDataLogFileException)
            {
                return true;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }
    }
}
