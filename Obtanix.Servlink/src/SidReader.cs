/*
 * Downloads the device's SID file over the session's connection as a chain of asynchronous
 * requests, where each reply callback sends the next request. The availability check first sends a
 * zero-byte ReadBytes probe at handle 0 to learn whether ReadBytes is supported. It then resolves
 * the "__SID" value handle and reports the result through the caller's delegate. Read resolves the
 * handle if needed and reads a metadata header for the size and data type. It then opens the
 * target file and requests the outstanding bytes until the reported size is reached, and finally
 * checks the file name against the parsed document's identifier. Finished and Error each fire at
 * most once per subscription, and every error path deletes whatever file sits at the target path.
 */
using System;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Servlink
{
    /// <summary>
    /// Provides methods to check if a SID file is available for download from the module as well as
    /// read/download the available SID file.
    /// </summary>
    public class SidReader : ISidReader
    {
        /// <summary>
        /// The message that is broadcast when the connection is lost before the sid file is completely read.
        /// </summary>
        public const string ConnectionLostErrorMessage = "Connection lost while attempting to retrieve sid file";

        private readonly ISession _session;
        /// <summary>
        /// Set by Read and cleared on success, on error and after deletion; a non-empty value means
        /// a download is in progress and its file may be removed.
        /// </summary>
        private string _sidFilePath;

        private GetValueHandle _getValueHandleRequest;
        /// <summary>
        /// Only the latest request of each kind is kept; reply handlers read results such as
        /// ValueHandle, BytesAvailable and Bytes from these fields rather than from their request
        /// argument.
        /// </summary>
        private ReadBytes _readBytesRequest;

        private Stream _sidStream;
        /// <summary>
        /// Null until a GetValueHandle request succeeds; Read skips the handle lookup when a value
        /// is present.
        /// </summary>
        private uint? _handle;
        /// <summary>
        /// Total size reported by the metadata header; the download ends once _totalBytesRead
        /// reaches it.
        /// </summary>
        private uint _bytesAvailable;
        private int _totalBytesRead;
        private Action<bool> _isSidAvailableDelegate;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="session">The session from which to retrieve the sid file</param>
        public SidReader(ISession session)
        {
            _session = session;
            // A reconnect during a download aborts it: the handler deletes the partial file and
            // raises Error.
            _session.Reconnecting += SessionReconnecting;
        }

        #region ISidReader members

        /// <summary>
        /// Event to notify of progress throughout the SID file download process.
        /// </summary>
        public event ProgressDelegate ProgressChanged;

        /// <summary>
        /// Event to notify when the SID file has finished downloading.
        /// </summary>
        public event Action<ISidDocument> Finished;

        /// <summary>
        /// Event to notify of any errors which may have occurred.
        /// </summary>
        public event Action<string> Error;

        /// <summary>
        /// Disposes of all resources.
        /// </summary>
        public void Dispose()
        {
            _session.Reconnecting -= SessionReconnecting;

            Close();

            // Only a download still in progress leaves a path here, so a completed file is kept.
            if (IsReadingSidFile)
            {
                DeleteSidFile();
            }
        }

        /// <summary>
        /// Checks whether or not a sid file is available to download.
        /// </summary>
        /// <param name="isSidAvailableDelegate">Delegate that will be called to let the client know whether or not a sid file is available.</param>
        public void IsSidAvailable(Action<bool> isSidAvailableDelegate)
        {
            _isSidAvailableDelegate = isSidAvailableDelegate;
            // SendReadBytesRequest dereferences _handle.Value, so the probe needs a non-null
            // handle; 0 is used before the real handle is known and is reset to null when the
            // probe replies.
            _handle = 0;
            _totalBytesRead = 0;

            // Only the probe reply's IsSupported flag is examined, not its data.
            GetMetaDataHeader(OnIsReadBytesSupported);
        }

        /// <summary>
        /// Reads the sid file from the device and saves it to the specified file path.
        /// </summary>
        /// <param name="sidFilePath">Full path of SID file including name and extension.</param>
        public void Read(string sidFilePath)
        {
            _sidFilePath = sidFilePath;
            _totalBytesRead = 0;

            // A handle left by a successful IsSidAvailable call is reused; otherwise it is looked
            // up before the metadata header is requested.
            if (!_handle.HasValue)
            {
                SendGetValueHandleRequest(OnGetValueHandleReply);
            }
            else
            {
                GetMetaDataHeader(OnMetaDataHeaderReceived);
            }
        }
        #endregion

        #region TurnOver reading

        private bool IsReadingSidFile => !string.IsNullOrEmpty(_sidFilePath);

        private void OnIsReadBytesSupported(Request.Request request)
        {
            _readBytesRequest = null;
            // The probe's state is discarded so the lookup that follows starts from a null handle.
            _handle = null;

            if(!request.IsSupported)
            {
                SignalSidAvailability(false);

                return;
            }

            SendGetValueHandleRequest(OnIsHandleAvailable);
        }

        private void SendGetValueHandleRequest(Request.Request.FinishedDelegate finished)
        {
            _getValueHandleRequest = new GetValueHandle("__SID", finished);

            _session.Connection.Send(_getValueHandleRequest);
        }

        private void OnIsHandleAvailable(Request.Request request)
        {
            if(request.DidSucceed)
            {
                _handle = _getValueHandleRequest.ValueHandle;
            }

            _getValueHandleRequest = null;

            // The delegate receives true only when ReadBytes is supported and the handle lookup
            // also succeeded.
            SignalSidAvailability(request.DidSucceed);
        }

        private void OnGetValueHandleReply(Request.Request request)
        {
            if (request.DidSucceed)
            {
                _handle = _getValueHandleRequest.ValueHandle;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("GetValueHandle failed. Result code: " + request.ResultCode, "Servlink");
                // SignalError also deletes any existing file at _sidFilePath, although this
                // download has not opened it yet.
                SignalError("GetValueHandle request failed.");
                return;
            }
            _getValueHandleRequest = null;

            GetMetaDataHeader(OnMetaDataHeaderReceived);
        }

        private void GetMetaDataHeader(Request.Request.FinishedDelegate finished)
        {
            // Begin index 0 with count 0 asks only for metadata: the size and the data type.
            SendReadBytesRequest(0, 0, finished);
        }

        private void OnMetaDataHeaderReceived(Request.Request request)
        {
            // Request for 0 bytes will only return metadata.
            if (!_readBytesRequest.DidSucceed)
            {
                System.Diagnostics.Trace.WriteLine("ReadBytes failed while retrieving metadata. Result code: " + request.ResultCode, "Servlink");
                SignalError("ReadBytes request failed.");
                return;
            }

            _bytesAvailable = _readBytesRequest.BytesAvailable;

            // On failure CreateSidStream has already raised Error, so nothing more is done here.
            if (!CreateSidStream(_readBytesRequest.DataType))
            {
                return;
            }

            _readBytesRequest = null;

            ReadSomeBytes(0);
        }

        private void ReadSomeBytes(uint beginIndex)
        {
            // Always asks for everything still outstanding; the device may return fewer bytes, in
            // which case OnReadBytesReply asks again from where that reply ended.
            SendReadBytesRequest(beginIndex, (_bytesAvailable - beginIndex), OnReadBytesReply);
        }

        private void SendReadBytesRequest(uint beginIndex, uint desiredCount, Request.Request.FinishedDelegate finished)
        {
            _readBytesRequest = new ReadBytes(_handle.Value, beginIndex, desiredCount, finished);

            _session.Connection.Send(_readBytesRequest);
        }

        private void OnReadBytesReply(Request.Request request)
        {
            if (!_readBytesRequest.DidSucceed)
            {
                System.Diagnostics.Trace.WriteLine("ReadBytes failed. Result code: " + request.ResultCode, "Servlink");
                SignalError("ReadBytes request failed.");
                return;
            }

            _sidStream.Write(_readBytesRequest.Bytes, 0, _readBytesRequest.Bytes.Length);

            _totalBytesRead += _readBytesRequest.Bytes.Length;
            SignalProgress(_totalBytesRead);

            if (_totalBytesRead < _bytesAvailable)
            {
                // Example: with 1000 bytes available, a first reply of 400 bytes at index 0 leads
                // to a request at index 400 for 600 bytes.
                var beginIndex = _readBytesRequest.BeginIndex + (uint)_readBytesRequest.Bytes.Length;

                // Request some more bytes
                ReadSomeBytes(beginIndex);
            }
            else
            {
                // All bytes have arrived; the file is closed and then parsed.
                NotifyAndCleanup();
            }
        }

        private bool CreateSidStream(ReadBytes.DataTypes dataType)
        {
            // Create the format stream
            if (dataType == ReadBytes.DataTypes.GZippedXml)
            {
                try
                {
                    // Create truncates any existing file at this path, so no stale trailing bytes
                    // remain.
                    var stream = new FileStream(_sidFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                    _sidStream = new FormattedStream(stream, FormattedStream.FormatTypes.Sid, 1);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error reading SID from the device: " + ex.Message, "Servlink");
                    SignalError("Error reading SID from the device: " + ex.Message);

                    return false;
                }
            }
            else
            {
                SignalError("Unsupported SID format stored in device.");

                return false;
            }

            return true;
        }

        private bool SignalProgress(int count)
        {
            // Passes the reported total and the count read so far; returns false when nobody is
            // subscribed.
            return ProgressChanged != null && ProgressChanged(_bytesAvailable, count);
        }

        private void NotifyAndCleanup()
        {
            _readBytesRequest = null;

            // The file was opened with FileShare.None, so the write stream is closed before
            // SidDocument reads the same path.
            Close();

            var sidDoc = new SidDocument(_sidFilePath);
            try
            {
                // A name mismatch throws into the catch below, where SignalError deletes the
                // downloaded file.
                ValidateSidFile(sidDoc);
                SignalReadBytesFinished(sidDoc);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine("SID file retrieved from the device was invalid. " + exc.Message, "Servlink");
                SignalError(exc.Message + " See the diagnostic log for more information.");
            }
        }

        private void SignalReadBytesFinished(ISidDocument sidDoc)
        {
            System.Diagnostics.Trace.WriteLine("Finished reading SID document:  " + _sidFilePath);

            // Cleared before raising Finished so a later Dispose or reconnect does not delete the
            // completed file.
            _sidFilePath = null;

            if (Finished != null)
            {
                Finished(sidDoc);
                // Handlers are dropped after one notification; a caller must subscribe again for
                // another download.
                Finished = null;
            }
        }

        private void SignalError(string errorMsg)
        {
            Close();

            // Also clears _sidFilePath, ending the in-progress state.
            DeleteSidFile();

            if (Error != null)
            {
                Error(errorMsg);
                // Like Finished, Error is one-shot, so a second failure reaches nobody unless
                // handlers are re-added.
                Error = null;
            }
        }

        private void Close()
        {
            if (_sidStream != null)
            {
                _sidStream.Close();
                _sidStream = null;
            }
        }

        private void DeleteSidFile()
        {
            // With a null or empty path File.Exists returns false, so nothing is deleted.
            if (File.Exists(_sidFilePath))
            {
                try
                {
                    File.Delete(_sidFilePath);
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Trace.WriteLine("Error while attempting to delete SID file " + _sidFilePath + ":  " + exc.Message);
                }
            }
            _sidFilePath = null;
        }

        private void SessionReconnecting(DataAccess.ISession obj)
        {
            Close();
            if (IsReadingSidFile)
            {
                DeleteSidFile();
            }

            // Raised on every reconnect, whether or not a download was running; the delete above
            // has already cleared the path, so SignalError finds no file.
            SignalError(ConnectionLostErrorMessage);
        }

        private void ValidateSidFile(ISidDocument sidDocument)
        {
            var fileName = Path.GetFileNameWithoutExtension(_sidFilePath);
            var fileExt = Path.GetExtension(_sidFilePath);
            // Example: a file saved as name.ext must hold a document whose Identifier equals
            // ApplicationIdentifier.CreateFromSidFile("name", ".ext").
            if (!ApplicationIdentifier.CreateFromSidFile(fileName, fileExt).Equals(sidDocument.Identifier))
            {
                throw new FormatException("Invalid SID file. SID identifier does not match SID file name.");
            }
        }

        private void SignalSidAvailability(bool isAvailable)
        {
            if (_isSidAvailableDelegate != null)
            {
                // Let the client know whether the sid is available or not.
                _isSidAvailableDelegate(isAvailable);
            }
        }
        #endregion
    }
}
