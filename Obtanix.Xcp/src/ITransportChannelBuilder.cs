using System;

namespace Obtanix.Xcp
{
    /// <summary>
    /// Declares the methods all transport channel builders must implement.
    /// <para> Transport channel builders are used to create new instances of Transport channels.</para>
    /// </summary>
    interface ITransportChannelBuilder
    {
        /// <summary>
        /// Passes the created channel to the callback instead of returning it, which lets a builder
        /// finish later.
        /// </summary>
        void CreateChannel(Action<ITransportChannel> finished);
        /// <summary>
        /// Stops a creation still in progress.
        /// </summary>
        void Abort();
        string Identifer { get; }
    }
}
