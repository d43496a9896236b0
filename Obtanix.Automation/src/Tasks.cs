using System;
using Obtanix.Sid;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Diagnostics;
using Obtanix.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolSpecification;

namespace Obtanix.Automation
{
    public static partial class Tasks
    {
        /// <summary>
        /// Creates a controller area network instance.
        /// </summary>
        /// <param name="adapterName">The name of the adapter.</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <returns>a new CAN network instance.</returns>
        public static CanNetwork CreateCanNetwork(string adapterName, CanBaudRate baudRate)
        {
            // Every network shares the process-wide service provider.
            return new CanNetwork(adapterName, baudRate, ServiceProvider.Singleton);
        }

        /// <summary>
        /// Creates a CAN Flexible Data-Rate (CAN FD) network instance.
        /// </summary>
        /// <param name="adapterName">The name of the adapter.</param>
        /// <param name="arbitrationBaudRate">The baud rate for arbitration phase.</param>
        /// <param name="dataBaudRate">The baud rate for data phase.</param>
        /// <returns>a new CAN FD network instance.</returns>
        public static CanFdNetwork CreateCanFdNetwork(string adapterName, ArbitrationBaudRate arbitrationBaudRate, DataBaudRate dataBaudRate)
        {
            return new CanFdNetwork(adapterName, arbitrationBaudRate, dataBaudRate, ServiceProvider.Singleton);
        }

        /// <summary>
        /// Creates a serial network instance.
        /// </summary>
        /// <param name="portName">The name of the COM port.</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <returns>a new serial network instance.</returns>
        public static SerialNetwork CreateSerialNetwork(string portName, SerialBaudRate baudRate)
        {
            return new SerialNetwork(portName, baudRate, ServiceProvider.Singleton);
        }

        /// <summary>
        /// Creates a TCP/IP network instance.
        /// </summary>
        /// <returns>a new IP network instance.</returns>
        public static IpNetwork CreateIpNetwork()
        {
            // Takes no address or adapter; it uses only the shared service provider.
            return new IpNetwork(ServiceProvider.Singleton);
        }

        /// <summary>
        /// Creates and initializes a session instance.
        /// </summary>
        /// <param name="networkName">The network name, such as a serial or CAN port.</param>
        /// <param name="deviceId">The Servlink device ID.</param>
        /// <param name="sidLocation">The location to the folder containing the SID for the device</param>
        /// <param name="password">The security Password for the device; if applicable</param>
        /// <param name="securityLevel">The security Level of access to the device</param>
        /// <returns>a new Session object.</returns>
        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static Session CreateSession(string networkName, string deviceId, string sidLocation, string password, int securityLevel)
        {
            // Serial only, with automatic baud rate detection; deviceId is not passed on to the
            // network or the session.
            SerialNetwork network = Tasks.CreateSerialNetwork(networkName, SerialBaudRate.AutoDetection);
            try
            {
                // The network is opened here and owned by the session from now on; if session
                // creation throws, the network is released below so the port is not left open.
                Session session = network.CreateServlinkSession(sidLocation, password, securityLevel);
                // Disposing the session also disposes the network it was created on, so callers
                // only need to dispose the session.
                session.Disposed = (s) => network.Dispose();
                return session;
            }
            catch
            {
                // Only reached when the session was not handed back, so nothing else holds the
                // network.
                network.Dispose();
                throw;
            }
        }
    }
}
