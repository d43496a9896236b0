using System;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// A client of the shared serial host, the separate program that owns the machine's serial
    /// ports so that several programs can use them (see SharedSerialHostActivation).
    /// </summary>
    public class SharedSerialClient
    {
        internal SharedSerialClient(string[] portNames)
        {
            PortNames = portNames ?? new string[0];
        }

        /// <summary>The serial ports the host offers.</summary>
        public string[] PortNames { get; private set; }

        public bool IsClosed { get; private set; }

        public event Action Closed;

        public void Close()
        {
            if (IsClosed)
            {
                return;
            }
            IsClosed = true;
            PortNames = new string[0];
            Closed?.Invoke();
        }
    }
}
