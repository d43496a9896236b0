using System;
using System.IO;

namespace Obtanix.Update
{
    /// <summary>Loads an update into a device; built by an IUpdateFactory once the device is ready for it.</summary>
    public interface IUpdateLoader : IDisposable
    {
        /// <summary>
        /// Loads the update read from the stream; written gets the bytes the device has received so
        /// far, then finished or failed ends the load. Asynchronous.
        /// </summary>
        void Load(Stream update, Action<long> written, Action finished, Action<string> failed);
    }
}
