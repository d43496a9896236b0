using System;
using System.Threading;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Connects to the shared serial host program. No such host is installed with this build, so
    /// activation fails, and callers go on without serial networks (as they do when the host fails
    /// to start).
    /// </summary>
    public static class SharedSerialHostActivation
    {
        public const string HostUnavailableMessage = "The shared serial host is not available; serial ports cannot be used.";

        /// <summary>The client, or null when the host could not be activated.</summary>
        public static SharedSerialClient ActivateHostSync(SynchronizationContext synchronizationContext)
        {
            System.Diagnostics.Trace.WriteLine(HostUnavailableMessage, "Servlink");
            return null;
        }

        /// <summary>Reports the outcome on the synchronization context given.</summary>
        public static void ActivateHostAsync(SynchronizationContext synchronizationContext, Action<SharedSerialClient> activated, Action activationFailed)
        {
            var client = ActivateHostSync(synchronizationContext);
            synchronizationContext.Post(state =>
            {
                if (client != null)
                {
                    activated?.Invoke(client);
                }
                else
                {
                    activationFailed?.Invoke();
                }
            }, null);
        }
    }
}
