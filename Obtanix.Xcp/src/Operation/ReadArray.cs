using System;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Xcp.Operation
{
    /// <summary>Reads a whole array (or list) from an address with SET_MTA and UPLOADs.</summary>
    internal class ReadArray : ReadValue
    {
        public ReadArray(uint address, IDataTypeDescriptor arrayDescriptor, Action<XcpOperation> finished)
            : base(address, arrayDescriptor, finished)
        {
        }

        protected override bool UsesShortUpload => false;
    }
}
