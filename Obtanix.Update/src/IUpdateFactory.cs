using System;

namespace Obtanix.Update
{
    /// <summary>Prepares an update of a device's firmware; the loader it builds arrives through the callback given to it.</summary>
    public interface IUpdateFactory : IDisposable
    {
        /// <summary>Starts building; asynchronous.</summary>
        void Build();
    }
}
