/*
 * Reads one typed value from a slave address and converts it with the data type descriptor. When
 * UsesShortUpload is true, a single SHORT_UPLOAD carries both the address and the byte count.
 * Otherwise SET_MTA sets the address, and then an UploadData built for the value's byte count
 * supplies upload commands, one per reply, until it is Finished. CommandFinished routes each reply
 * by comparing it with the commands held in the fields, and Finish parses the collected bytes into
 * Value. A subclass can override UsesShortUpload to force the longer path.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Reads one value from an address: with SHORT_UPLOAD when its bytes fit one reply,
    /// otherwise with SET_MTA and as many UPLOADs as it takes.
    /// </summary>
    internal class ReadValue : XcpOperation
    {
        private readonly uint _address;
        private readonly IDataTypeDescriptor _dataTypeDescriptor;
        private ShortUpload _shortUpload;
        private SetMta _setMta;
        private UploadData _uploadData;
        private bool _started;

        public ReadValue(uint address, IDataTypeDescriptor dataTypeDescriptor, Action<XcpOperation> finished)
            : base(finished)
        {
            _address = address;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        /// <summary>The value read; null until the operation succeeded.</summary>
        public TextValue Value { get; private set; }

        /// <summary>
        /// Decided from the value's byte count against RequestByteCountLimit, and evaluated again
        /// on each start, including a restart after a time out.
        /// </summary>
        protected virtual bool UsesShortUpload => ShortUpload.SupportsDataSize(_dataTypeDescriptor.ByteCount, RequestByteCountLimit);

        protected override bool CanExecute => !_started;

        protected override void BeginExecute()
        {
            _started = true;
            SendFirstCommand();
        }

        private void SendFirstCommand()
        {
            if (UsesShortUpload)
            {
                _shortUpload = new ShortUpload((uint)_dataTypeDescriptor.ByteCount, _address, ApplicationProtocolConfiguration);
                Send(_shortUpload);
                return;
            }
            // Drops an upload left from an attempt that timed out, so a fresh UploadData starts
            // once the new SET_MTA is answered.
            _uploadData = null;
            _setMta = new SetMta(_address, ApplicationProtocolConfiguration);
            Send(_setMta);
        }

        protected override void CommandFinished(Command.Command command)
        {
            if (command == _shortUpload)
            {
                Finish(_shortUpload.Data);
                return;
            }
            if (command == _setMta)
            {
                // Created only once SET_MTA has been answered, so the uploads follow the address
                // it set.
                _uploadData = new UploadData((uint)_dataTypeDescriptor.ByteCount, ApplicationProtocolConfiguration);
            }
            else
            {
                _uploadData.CommandFinished(command);
                if (_uploadData.Finished)
                {
                    Finish(_uploadData.Data);
                    return;
                }
            }
            // Reached after SET_MTA or after an upload reply that did not finish, and sends the
            // next upload command.
            Send(_uploadData.NextCommand);
        }

        private void Finish(DataStream data)
        {
            Value = _dataTypeDescriptor.ReadValueFromStream(data);
            SignalFinished(succeeded: true);
        }

        /// <summary>The read starts over, since where an upload stopped is unknown.</summary>
        protected override void ContinueAfterTimeOut()
        {
            SendFirstCommand();
        }
    }
}
