/*
 * Reads the slave's identification text in one operation. A GET_ID command goes out first. If its
 * reply carries no identification but a nonzero length, an UploadData of that length supplies
 * further commands, one per reply, until it reports Finished. CommandFinished tells the GET_ID
 * reply from upload replies by comparing references. The uploaded bytes are decoded as ASCII with
 * trailing NUL characters cut off. A time out starts again from GET_ID and drops any partial
 * upload.
 */
using System;
using System.Text;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Reads an identification of the slave: GET_ID, then, when the reply does not hold it,
    /// uploads it from where GET_ID set the memory transfer address.
    /// </summary>
    internal class GetIdentification : XcpOperation
    {
        private readonly GetId.GetIdRequestIdType _requestIdType;
        private GetId _getId;
        private UploadData _uploadData;
        /// <summary>
        /// Set on the first BeginExecute so that CanExecute turns false and the operation cannot be
        /// begun a second time.
        /// </summary>
        private bool _started;

        public GetIdentification(GetId.GetIdRequestIdType requestIdType, Action<XcpOperation> finished)
            : base(finished)
        {
            _requestIdType = requestIdType;
        }

        public string Identification { get; private set; }

        protected override bool CanExecute => !_started;

        protected override void BeginExecute()
        {
            _started = true;
            SendGetId();
        }

        private void SendGetId()
        {
            // Clears an upload left from an earlier attempt, so replies after a restart never
            // reach an old UploadData.
            _uploadData = null;
            _getId = new GetId(_requestIdType, ApplicationProtocolConfiguration);
            Send(_getId);
        }

        protected override void CommandFinished(Command.Command command)
        {
            if (command == _getId)
            {
                // A reply that holds the text, or one announcing a length of zero, ends the
                // operation here; a zero length yields an empty string.
                if (_getId.Identification != null || _getId.Length == 0)
                {
                    Identification = _getId.Identification ?? string.Empty;
                    SignalFinished(succeeded: true);
                    return;
                }
                _uploadData = new UploadData(_getId.Length, ApplicationProtocolConfiguration);
            }
            else
            {
                _uploadData.CommandFinished(command);
                if (_uploadData.Finished)
                {
                    var data = _uploadData.Data;
                    // Example: the bytes 'A', 'B', 0, 0 decode to "AB".
                    Identification = Encoding.ASCII.GetString(data.ReadBytes((int)data.Length)).TrimEnd('\0');
                    SignalFinished(succeeded: true);
                    return;
                }
            }
            Send(_uploadData.NextCommand);
        }

        /// <summary>Where an upload stopped is unknown, so the identification is asked for again.</summary>
        protected override void ContinueAfterTimeOut()
        {
            SendGetId();
        }
    }
}
