using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Connects to the shared serial host program (see SharedSerialClient for how they talk). When
    /// no host answers, the activation starts the host program (SHARED_SERIAL_HOST, else
    /// SharedSerialHost.exe beside this assembly) and waits for it to answer. Callers go on without
    /// serial networks when it cannot be activated.
    /// </summary>
    public static class SharedSerialHostActivation
    {
        public const string HostUnavailableMessage = "The shared serial host is not available; serial ports cannot be used.";

        public const string HostProgramSetting = "SHARED_SERIAL_HOST";

        public const string HostProgramName = "SharedSerialHost.exe";

        /// <summary>How long a host just started is waited for.</summary>
        private const int StartTimeoutMillisec = 15000;

        /// <summary>The client, or null when the host could not be activated.</summary>
        public static SharedSerialClient ActivateHostSync(SynchronizationContext synchronizationContext)
        {
            var client = Connect();
            if (client != null)
            {
                return client;
            }

            var program = Environment.GetEnvironmentVariable(HostProgramSetting);
            if (string.IsNullOrEmpty(program))
            {
                // Where the assembly was loaded from (CodeBase), not a shadow copy of it (Location).
                program = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SharedSerialHostActivation).Assembly.CodeBase).LocalPath), HostProgramName);
            }
            if (!File.Exists(program))
            {
                Trace.WriteLine(HostUnavailableMessage + " (" + program + " is missing)", "Servlink");
                return null;
            }
            try
            {
                // The host writes nothing and reads nothing: its standard streams are not inherited.
                Process.Start(new ProcessStartInfo(program)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                })?.Dispose();
            }
            catch (Exception e) when (e is Win32Exception || e is InvalidOperationException)
            {
                Trace.WriteLine(HostUnavailableMessage + " (" + program + ": " + e.Message + ")", "Servlink");
                return null;
            }

            var deadline = DateTime.UtcNow.AddMilliseconds(StartTimeoutMillisec);
            while (client == null && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
                client = Connect();
            }
            if (client == null)
            {
                Trace.WriteLine(HostUnavailableMessage + " (" + program + " does not answer)", "Servlink");
            }
            return client;
        }

        /// <summary>Activates on a thread of its own; the outcome is reported on the synchronization context given.</summary>
        public static void ActivateHostAsync(SynchronizationContext synchronizationContext, Action<SharedSerialClient> activated, Action activationFailed)
        {
            ThreadPool.QueueUserWorkItem(unused =>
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
            });
        }

        /// <summary>A client of the host that answers, or null.</summary>
        private static SharedSerialClient Connect()
        {
            TcpClient control = null;
            try
            {
                control = SharedSerialClient.ConnectToHost();
                if (SharedSerialClient.Exchange(control.GetStream(), "PORTS")[0] == "PORTS")
                {
                    return new SharedSerialClient(control);
                }
            }
            catch (Exception e) when (e is SocketException || e is IOException)
            {
            }
            control?.Close();
            return null;
        }
    }
}
