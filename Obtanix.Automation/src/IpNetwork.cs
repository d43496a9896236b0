using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Tcp;
using eTcp = Obtanix.Tcp;
using ServlinkTcp = Obtanix.Servlink.Tcp;
using XcpTcp = Obtanix.Xcp.Tcp;

namespace Obtanix.Automation
{
    /// <summary>
    /// This class represents an IP network.
    /// </summary>
    public class IpNetwork : Network
    {
        /// <summary>
        /// Initializes a IpNetwork from a service provider
        /// </summary>
        /// <param name="serviceProvider"></param>
        internal IpNetwork(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
        /// <summary>
        /// Host, port and protocol are stored by each Create or Program call and read later in
        /// ConfigureNetwork, so calls on one instance must not overlap.
        /// </summary>
        private string _hostAddress;
        private Type _protocol;
        /// <summary>
        /// Used as the port by the Servlink overloads, which never set it, unless an earlier Xcp
        /// call left a different value.
        /// </summary>
        private int _port = ServlinkTcp.ApplicationProtocolFactory.DefaultPortNumber;

        /// <summary>
        /// Create a session on a Servlink device via a TCP/IP link.  User account login security is used.
        /// </summary>
        /// <param name="hostAddress">The IP address of the device. For Obtanix, this is usually 172.22.100.1.</param>
        /// <param name="sidLocation">The network location containing the SID files for the device. 
        /// The network location could be a file system path or a URI. The URI must begin with either 
        /// http:// or https://. Here is an example using a network location with a URI:
        /// "http://www.fwp.example.com/fwp11044/SIDs/"
        /// Here is an example using a network location with a file system path:
        /// "C:\Obtanix Share\SkyBaby_50(SH3-305-xxx-000)\SIDs\"</param>
        /// <param name="accountName">User account name that will be used to log into the device. Obtanix devices
        /// can be configured with maximum of 16 user accounts.</param>
        /// <param name="password">User account password that will be used for the log in sequence.</param>
        /// <returns>a session</returns>
        public Session CreateServlinkTcpSession(string hostAddress, string sidLocation, string accountName, string password)
        {
            _hostAddress = hostAddress;
            _protocol = typeof(ServlinkTcp.ApplicationProtocolFactory);
            // An empty device id means the first session found on the network is used.
            return base.CreateSession(string.Empty, sidLocation, "TCP/IP", new AccountBasedSecurityCredentials(accountName, password));
        }

        /// <summary>
        /// Create a session on a Servlink device via a TCP/IP link.  User account login security is used.
        /// </summary>
        /// <param name="hostAddress">The IP address of the device. For Obtanix, this is usually 172.22.100.1.</param>
        /// <param name="sidLocation">The network location containing the SID files for the device. 
        /// The network location could be a file system path or a URI. The URI must begin with either 
        /// http:// or https://. Here is an example using a network location with a URI:
        /// "http://www.fwp.example.com/fwp11044/SIDs/"
        /// Here is an example using a network location with a file system path:
        /// "C:\Obtanix Share\SkyBaby_50(SH3-305-xxx-000)\SIDs\"</param>
        /// <param name="accountName">User account name that will be used to log into the device. Obtanix devices
        /// can be configured with maximum of 16 user accounts.</param>
        /// <param name="password">User account password that will be used for the log in sequence.</param>
        /// <param name="trustUnrecognizedFingerprint">True to treat unrecognized fingerprint as trusted</param>
        /// <returns>a session</returns>
        public Session CreateServlinkTcpSession(string hostAddress, string sidLocation, string accountName, string password, bool trustUnrecognizedFingerprint)
        {
            _hostAddress = hostAddress;
            _protocol = typeof(ServlinkTcp.ApplicationProtocolFactory);
            // When trustUnrecognizedFingerprint is true, an unknown device fingerprint is accepted
            // without confirmation.
            return base.CreateSession(string.Empty, sidLocation, "TCP/IP", new AccountBasedSecurityCredentials(accountName, password), trustUnrecognizedFingerprint);
        }

        /// <summary>
        /// Create a session on a Servlink device via a TCP/IP link.  Trust based security is used.
        /// </summary>
        /// <param name="hostAddress">The IP address of the device. For Obtanix, this is usually 172.22.100.1.</param>
        /// <param name="sidLocation">The network location containing the SID files for the device. 
        /// The network location could be a file system path or a URI. The URI must begin with either 
        /// http:// or https://. Here is an example using a network location with a URI:
        /// "http://www.fwp.example.com/fwp11044/SIDs/"
        /// Here is an example using a network location with a file system path:
        /// "C:\Obtanix Share\SkyBaby_50(SH3-305-xxx-000)\SIDs\"</param>
        /// <param name="password">Security password that will be used when requesting assignment at a specified
        /// access level.</param>
        /// <param name="securityLevel">Security access level at which to be assigned for this session after the log 
        /// in sequence. 0 for maintenance, 1 for service.</param>
        /// <returns>A session.</returns>
        public Session CreateServlinkTcpSession(string hostAddress, string sidLocation, string password, int securityLevel)
        {
            _hostAddress = hostAddress;
            _protocol = typeof(ServlinkTcp.ApplicationProtocolFactory);
            // Trust-based security: the device assigns the given access level after login rather
            // than a user account.
            return base.CreateSession(string.Empty, sidLocation, "TCP/IP", new SecurityCredentials(securityLevel, password));
        }

        /// <summary>
        /// Creates the Xcp TCP session. Device assumed it is a Xcp application.
        /// </summary>
        /// <param name="hostAddress">The IP address of the device. For Obtanix, this is usually 172.22.100.1.</param>
        /// <param name="port">The port number. Default = 666</param>
        /// <param name="sidPath">The network path to the SID document. For example, Documents/SkyBaby_50(SH3-305-xxx-000)/SIDs </param>
        /// <returns>The xcp session</returns>
        public Session CreateXcpTcpSession(string hostAddress, int port, string sidPath)
        {
            _hostAddress = hostAddress;
            _port = port;
            _protocol = typeof(XcpTcp.ApplicationProtocolFactory);
            // Null credentials mean no security login is attempted.
            return base.CreateSession(string.Empty, sidPath, "TCP/IP", null);
        }

        /// <summary>
        /// Create a session on an Xcp device via a TCP/IP link.
        /// </summary>
        /// <param name="hostAddress">IP Address to a device. 172.22.100.20</param>
        /// <param name="port">Port number.  666</param>
        /// <param name="sidPath">The network path to the SID document. For example, Documents/SkyBaby_50(SH3-305-xxx-000)/SIDs </param>
        /// <param name="password">The xcp password. For security level 3 (admin).</param>
        /// <param name="securityLevel">0 - Maintenance, 1 - Service, 2 - Super, 3 - Admin </param>
        /// <returns>The xcp session</returns>
        public Session CreateXcpTcpSession(string hostAddress, int port, string sidPath, string password, int securityLevel)
        {
            _hostAddress = hostAddress;
            _port = port;
            _protocol = typeof(XcpTcp.ApplicationProtocolFactory);
            return base.CreateSession(string.Empty, sidPath, "TCP/IP", new SecurityCredentials(securityLevel, password));
        }

        /// <summary>
        /// Programs a xcp device using a release (.wdn) file.
        /// </summary>
        /// <param name="filePath">The file path to the release file. Ex. C:\FlashFiles\SkyBaby_50_3.028_.wdn</param>
        /// <param name="hostAddress">The IP address of the device. For Obtanix, this is usually 172.22.100.1.</param>
        /// <param name="port">The port number. Default = 666</param>
        /// <param name="progressUpdated">A delegate for recieving progress updates. Optional. Use null to omit.</param>
        /// <param name="securityDllPath">The path to the security DLL.</param>
        public void ProgramDeviceXcp(string filePath, string hostAddress, int port, Action<Progress> progressUpdated, string securityDllPath)
        {
            _hostAddress = hostAddress;
            _port = port;
            _protocol = typeof(XcpTcp.ApplicationProtocolFactory);
            // No SID provider is needed here, since only the application load is used; the session
            // is disposed once loading ends or throws.
            using (Session session = base.CreateSession(string.Empty, (ISidDocumentProvider)null, "TCP/IP", null))
            {
                session.LoadApplication(filePath, securityDllPath, progressUpdated);
            }
        }

        /// <summary>
        /// Programs a xcp device using a release (.wdn) file and a password.
        /// </summary>
        /// <param name="filePath">The file path to the release file. Ex. C:\FlashFiles\SkyBaby_50_3.028_.wdn</param>
        /// <param name="hostAddress">The IP address of the device. For Obtanix, this is usually 172.22.100.1.</param>
        /// <param name="port">The port number. Default = 666</param>
        /// <param name="progressUpdated">A delegate for receiving progress updates. Optional. Use null to omit.</param>
        /// <param name="securityDllPath">The path to the security DLL.</param>
        /// <param name="password">The password used when loading the application.</param>
        public void ProgramDeviceXcp(string filePath, string hostAddress, int port, Action<Progress> progressUpdated, string securityDllPath, string password)
        {
            _hostAddress = hostAddress;
            _port = port;
            _protocol = typeof(XcpTcp.ApplicationProtocolFactory);
            using (Session session = base.CreateSession(string.Empty, (ISidDocumentProvider)null, "TCP/IP", null))
            {
                session.LoadApplication(filePath, securityDllPath, password, progressUpdated);
            }
        }

        /// <summary>
        /// Programs a xcp device using a release (.wdn) file.
        /// </summary>
        /// <param name="filePath">The file path to the release file. Ex. C:\FlashFiles\SkyBaby_50_3.028_.wdn</param>
        /// <param name="hostAddress">IP Address to a device. 172.22.100.20</param>
        /// <param name="port">The port number. Default = 666</param>
        /// <param name="progressAdapter">A progress adapter. Optional. Use null to omit.</param>
        /// <param name="securityDllPath">The path to the security DLL.</param>
        public void ProgramDeviceXcp(string filePath, string hostAddress, int port, ProgressAdapter progressAdapter, string securityDllPath)
        {
            // A null adapter passes a null delegate, which means no progress updates.
            ProgramDeviceXcp(filePath, hostAddress, port, progressAdapter?.ProgressAction, securityDllPath);
        }

        /// <summary>
        /// Programs a xcp device using a release (.wdn) file and a password.
        /// </summary>
        /// <param name="filePath">The file path to the release file. Ex. C:\FlashFiles\SkyBaby_50_3.028_.wdn</param>
        /// <param name="hostAddress">IP Address to a device. 172.22.100.20</param>
        /// <param name="port">The port number. Default = 666</param>
        /// <param name="progressAdapter">A progress adapter. Optional. Use null to omit.</param>
        /// <param name="securityDllPath">The path to the security DLL.</param>
        /// <param name="password">The password used when loading the application.</param>
        public void ProgramDeviceXcp(string filePath, string hostAddress, int port, ProgressAdapter progressAdapter, string securityDllPath, string password)
        {
            ProgramDeviceXcp(filePath, hostAddress, port, progressAdapter?.ProgressAction, securityDllPath, password);
        }

        /// <summary>
        /// Programs a xcp device using a release (.wdn) file.
        /// </summary>
        /// <param name="filePath">The file path to the release file. Ex. C:\FlashFiles\SkyBaby_50_3.028_.wdn</param>
        /// <param name="hostAddress">The IP address of the device. For Obtanix, this is usually 172.22.100.1.</param>
        /// <param name="port">The port number. Default = 666</param>
        /// <param name="progressUpdated">A delegate for receiving progress updates. Optional. Use null to omit.</param>
        [Obsolete("This method is deprecated and will be removed in a future version. Please use the other IpNetwork.ProgramDeviceXcp method.")]
        public void ProgramDeviceXcp(string filePath, string hostAddress, int port, Action<Progress> progressUpdated)
        {
            // Passes a null security DLL path.
            ProgramDeviceXcp(filePath, hostAddress, port, progressUpdated, null);
        }

        /// <summary>
        /// Sets the device address and selects the protocol on the TCP network.
        /// </summary>
        protected override void ConfigureNetwork(DataAccess.INetwork network)
        {
            eTcp.NetworkProperties properties = (eTcp.NetworkProperties)network.Properties;
            foreach (ITcpApplicationProtocolFactory protocolFactory in properties.Protocols)
            {
                // The exact runtime type is compared, so a subclass of the factory doesn't match.
                // When no factory matches, the selected protocol is left unchanged.
                if (protocolFactory.GetType().Equals(_protocol))
                {
                    properties.SelectedProtocol = protocolFactory;
                    break;
                }
            }
            // Replaces the remembered device list of the selected protocol with only this host and
            // port, so the connection goes to just that device.
            properties.LastConnectedDeviceIdsForSelectedProtocol = new eTcp.NetworkProperties.DeviceIdentifier[] { new eTcp.NetworkProperties.DeviceIdentifier(_hostAddress, _port) };
        }

        private enum SupportedProtocols
        {
            Servlink = 0,
            XCP = 1,
        }
    }
}
