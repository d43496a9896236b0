using System;
using System.Threading;

namespace Obtanix.Xcp
{
    /// <summary>
    /// The delegate declaration of the transport message received event.
    /// </summary>
	internal delegate void TransportMessageReceived(ITransportChannel transportChannel, Byte[] messageData);
	/// <summary>
	/// Carries raw protocol packets between the master and one device; received data is raised as
	/// messages on SynchronizationContext.
	/// </summary>
	internal interface ITransportChannel : IDisposable
	{
        event TransportMessageReceived MessageReceived;
	    SynchronizationContext SynchronizationContext { get; }
		/// <summary>
		/// Data must fit a single transport frame; implementations may pad it.
		/// </summary>
		void Send(Byte[] data);

	    string Identifer { get; }
        void Clear();
	}
}
