using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool.Trending.BinaryDataLog;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Provider for DataLogBuffers
    /// 
    /// This is used to define what type of DataLogBuffer should be created when
    /// CreateDataLogBuffer gets called.  
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class DataLogBufferProvider : ISerializable
    {
        /// <summary>
        /// This helper method allows an instance of the DataLogBufferProvider to be
        /// constructed during the deserialization process using the system provided deserializer.
        /// 
        /// The Newtonsoft deserializer doesn't call the constructor that was created for the
        /// the System.Runtime.Serialization.Serializable attribute.
        /// </summary>
        [JsonConstructor]
        private DataLogBufferProvider() { }

        /// <summary>
        /// Constructor to create an instance of the DataLogBufferProvider.
        /// 
        /// Within the constructor we can set some values that shouldn't be changed outside of the
        /// DataLogBufferProvider class. Values set here are also guaranteed to be non null.
        /// </summary>
        /// <param name="openFromDataLogDirectory">if set to <c>true</c> [open from data log directory].</param>
        public DataLogBufferProvider(bool openFromDataLogDirectory)
        {
            _openFromDataLogDirectory = openFromDataLogDirectory;
        }

        private DataLogBufferProvider(SerializationInfo info, StreamingContext context)
        {
            _openFromDataLogDirectory = info.GetBoolean("_openFromDataLogDirectory");
        }

        #region ISerializable Members

        /// <summary>
        /// Get Serialization info and store it in member variable
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context for storing serialized DataLogBufferProvider</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_openFromDataLogDirectory", _openFromDataLogDirectory);
        }
        #endregion

        public Func<string> FileNameProvider { get; set; }

        #region Utility Functions

        /// <summary>
        /// Creates the data log buffer.
        /// </summary>
        /// <param name="clearing">if set to <c>true</c> [clearing].</param>
        /// <param name="openAppend">if set to <c>true</c> [open append].</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="onStorageFailure">The on storage failure.</param>
        /// <param name="maxSampleCount">Only applies to the InMemoryDataLogBuffer type. If supplied, trims the log buffer to the sample count</param>
        public DataLogBuffer CreateDataLogBuffer(bool clearing, bool openAppend, CancellationToken cancellationToken, Action<Exception> onStorageFailure, int? maxSampleCount)
        {
            // A file name provider that is missing, or that gives null or an empty name, falls
            // back to in-memory storage.
            if (FileNameProvider != null && !string.IsNullOrEmpty(FileNameProvider())) 
            {
                return GetDataLogFile(clearing, openAppend, cancellationToken, onStorageFailure);
            }

            return new InMemoryDataLogBuffer(onStorageFailure)
            {
                MaxSampleCount = maxSampleCount
            };
        }

        /// <summary>
        /// Opens the file without appending; the user callback is not used here, so overriding
        /// types may use it.
        /// </summary>
        public virtual DataLogBuffer OpenReadOnlyDataLogBuffer(string filePath, CancellationToken cancellationToken, Action<string> informUser)
        {
            return new BinaryDataLogBuffer(filePath, cancellationToken, onStorageFailure: null, openAppend: false);
        }
        #endregion

        private DataLogBuffer GetDataLogFile(bool replaceFile, bool openAppend, CancellationToken cancellationToken, Action<Exception> onStorageFailure)
        {
            // With the directory flag set, the name is taken relative to the data log directory,
            // joined with a backslash.
            string fileName = _openFromDataLogDirectory ? ApplicationProperties.Singleton.DataLogFileDirectory + "\\" + FileNameProvider() : FileNameProvider();

            // Clearing deletes any existing file first so a new log starts empty.
            if (replaceFile && File.Exists(fileName))
                File.Delete(fileName);

            return new BinaryDataLogBuffer(fileName, cancellationToken, onStorageFailure, openAppend);
        }

        #region Member Variables

        [JsonProperty(PropertyName = "OpenFromDataLogDirectory")]
        private readonly bool _openFromDataLogDirectory;

        #endregion
    }
}
