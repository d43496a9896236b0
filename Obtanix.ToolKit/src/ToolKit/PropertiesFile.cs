/*
 * Holds named settings in an in-memory Hashtable; subclasses name the file through GetFilePath and
 * label trace messages through GetPropertiesType. Load reads the file's format version first, then
 * reads JSON for version 9 and above and the older BinaryFormatter layouts below that. Any load
 * failure leaves an empty cache. SetProperty writes through: each change saves the whole table as
 * JSON, first into a memory buffer so that the file is truncated only after serialization has
 * succeeded. RemoveProperty changes only memory until the next save.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obtanix.DataAccess;
using Obtanix.ToolKitCore.Serialization;
using Obtanix.Utility;
using DictionaryEntry = System.Collections.DictionaryEntry;
using File = System.IO.File;

namespace Obtanix.ToolKit
{
    public abstract class PropertiesFile
    {
        protected abstract string GetFilePath();
        protected abstract string GetPropertiesType();
        /// <summary>
        /// Save writes this version, and Load uses it as the threshold: files reporting 9 or higher
        /// are read as JSON.
        /// </summary>
        private const int FormatVersion = 9;
        private Hashtable _cache;
        private PropertiesFileJsonSerializer _propertiesFileJsonSerializer;

        #region Public Methods

        public PropertiesFile()
        {
            _cache = new Hashtable();
            _propertiesFileJsonSerializer = new PropertiesFileJsonSerializer();
        }

        private void Load(Stream inStream, int version)
        {
            try
            {
                // Protect against bogus file contents
                if (inStream.Length <= 0L)
                {
                    return;
                }
                if (version >= FormatVersion)
                {

                    _cache = _propertiesFileJsonSerializer.Deserialize(inStream);
                }
                else
                {
                    LoadBinaryStream(inStream, version);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(GetPropertiesType() + " Properties load failed. " + ex.ToString());
                if (ex.InnerException != null)
                {
                    Trace.WriteLine(ex.InnerException.ToString());
                }
                // Any failure, including one partway through a read, resets to an empty table
                // rather than keeping the previous cache.
                _cache = new Hashtable();
            }
        }

        private void LoadBinaryStream(Stream inStream, int version)
        { 
            Stream stream;
            // For versions 1 and up, the stream is wrapped in FormattedStream before
            // deserializing. Version 0 means no header was recognised, so the raw stream is read
            // as it is.
            if (version >= 1)
            {
                stream = new FormattedStream(inStream);
            }
            else
            {
                stream = inStream;
            }
            IFormatter binForm = new BinaryFormatter();
            binForm.Binder = new AppPropLegacySerializationBinder();
            _cache = (Hashtable)binForm.Deserialize(stream);
        }

        private void Save(Stream outStream)
        {
            try
            {
                _propertiesFileJsonSerializer.Serialize(_cache, FormatVersion, outStream);
            }
            catch (Exception)
            {
                // The buffer is rewound before the exception is rethrown, and nothing has reached
                // the file at this point.
                outStream.Position = 0L;

                throw;
            }
        }

        public void Load()
        {
            if (!File.Exists(GetFilePath()))
            {
                // Doesn't exist so there is nothing to do at this time
                return;
            }

            FileStream inStream = new FileStream(GetFilePath(), FileMode.Open, FileAccess.Read);
            // GetFormatVersion restores the stream position, so Load reads from the start of the
            // file.
            int version = GetFormatVersion(inStream);
            Load(inStream, version);
            inStream.Close();
        }

        /// <summary>
        /// Tries the JSON serializer's version probe first. If that throws, it rewinds and reads a
        /// FormattedStream header, and uses that header's version only for the parameter file
        /// format type. Returns 0 when neither recognises the file. The finally block rewinds the
        /// stream in every case, including the early JSON return.
        /// </summary>
        private int GetFormatVersion(Stream stream)
        {
            var start = stream.Position;
            var formatVersion = 0;
            try
            {
                try
                {
                    return _propertiesFileJsonSerializer.GetFormatVersion(stream);
                }
                catch (Exception)
                {
                    stream.Position = start;
                }
                var serializerTemp = new FormattedStream(stream);
                if ((serializerTemp.FormatType == FormattedStream.FormatTypes.ObtanixParameterFileFormat))
                {
                    formatVersion = serializerTemp.Version;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to determine PropertiesFile FormatVersion", e);
            }
            finally
            {
                stream.Position = start;
            }
            return formatVersion;
        }


        public void Save()
        {
            var filePath = GetFilePath();

            // If another process holds the file, the save is skipped with only a trace, leaving
            // memory and file out of step.
            if (File.Exists(filePath) && IsFileLocked(filePath))
            {
                Trace.WriteLine(GetPropertiesType() + " Properties save failed. " + filePath + " file is locked by other process.");
                return;
            }

            FileStream outStream = null;
            try
            {
                // Serializing to memory first means a serializer failure never truncates the
                // existing file.
                var buffer = new MemoryStream();
                Save(buffer);
                outStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                buffer.WriteTo(outStream);
            }
            catch (IOException ex)
            {
                LogPropertiesSaveFailure("Properties save failed due to IO exception", ex);
            }
            catch (Exception ex)
            {
                LogPropertiesSaveFailure("Properties save failed due to an unexpected error", ex);
                // After an unexpected error the in-memory settings are discarded and reloaded from the file.
                _cache = new Hashtable();
                Load();
            }
            finally
            {
                try
                {
                    // If the FileStream was not created, outStream is null and this throws; the
                    // catch below only traces it.
                    outStream.Close();
                }
                catch (Exception ex)
                {
                    LogPropertiesSaveFailure("Properties file stream closing failed due to an unexpected error", ex);
                }
            }
        }

        private void LogPropertiesSaveFailure(string message, Exception ex)
        {
            Trace.WriteLine(string.Format("{0} {1}. {2}", GetPropertiesType(), message, ex));
            if (ex.InnerException != null)
            {
                Trace.WriteLine(ex.InnerException);
            }
        }

        private bool IsFileLocked(string filePath)
        {
            try
            {
                // Opening with FileShare.None tests for a lock. Any IOException, not only a
                // sharing violation, counts as locked.
                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                return true;
            }

            return false;
        }

        public object GetProperty(string name)
        {
            return _cache[name];
        }

        /// <summary>
        /// Returns a new table holding only the INetworkProperties values whose AreValid is true.
        /// Other values are never included.
        /// </summary>
        public Hashtable GetNetworkProperties()
        {
            Hashtable rvalue = new Hashtable();
            foreach (DictionaryEntry entry in _cache)
            {
                INetworkProperties property = entry.Value as INetworkProperties;
                if (property != null)
                {
                    try
                    {
                        if (property.AreValid)
                        {
                            rvalue.Add(entry.Key, entry.Value);
                        }
                    }
                    catch (Exception)
                    {
                        // Assume that properties that throw are bogus and should be skipped
                    }
                }
            }
            return rvalue;
        }

        /// <summary>
        /// Gets a property with a default value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value for the given name or the defaultValue if the name is not found. Null if the name is not found and a default value is not provided</returns>
        public object GetProperty(string name, object defaultValue)
        {
            // A stored null is treated like a missing name, so both cases return defaultValue.
            if (GetProperty(name) == null)
                return defaultValue;

            return GetProperty(name);
        }

        public virtual void SetProperty(string name, object value)
        {
            _cache[name] = value;
            // Every set rewrites the whole file, not just the changed entry.
            Save();
        }

        public void RemoveProperty(string name)
        {
            // Only memory changes; the removal is written out with the next SetProperty or Save.
            if (_cache.ContainsKey(name))
            {
                _cache.Remove(name);
            }
        }

        #endregion
    }
}
