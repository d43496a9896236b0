using System;

using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.Automation
{
    /// <summary>
    /// Represents a network on a CAN bus.
    /// </summary>
    public class CanNetwork : Network
    {
        private readonly string _adapterName;
        private readonly BaudRateMode _baudRate;
        /// <summary>
        /// Replaced on each call and read by ConfigureNetwork during CreateSession.
        /// </summary>
        private INetworkConfiguration _configuration;

        internal CanNetwork(string adapterName, CanBaudRate baudRate, IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            _adapterName = adapterName;

            // Rejects integer values cast to CanBaudRate that have no named member.
            if (!Enum.IsDefined(typeof(CanBaudRate), baudRate))
            {
                throw new ArgumentException("Baud rate is invalid.");
            }

            // Mapped by member name, so both enums must keep matching names or Parse throws.
            _baudRate = (BaudRateMode)Enum.Parse(typeof(BaudRateMode), baudRate.ToString());
        }

        /// <summary>
        /// Create a Session object using the CANopen protocol.
        /// </summary>
        /// <param name="remoteNodeId">Address of remote device.</param>
        /// <param name="timeoutSeconds">Timeout value, in seconds, for communicating to/from the device.</param>
        /// <param name="sidLocation">The location of the device's SID file in DLL Installation XML format.</param>
        /// <returns>A session configured for CANopen protocol.</returns>
        public Session CreateCanOpenSession(string remoteNodeId, float timeoutSeconds, string sidLocation)
        {
            // CANopen uses the given timeout and addresses the device by remoteNodeId.
            _configuration = new CanOpenConfig(_baudRate, timeoutSeconds);
            // CreateSession uses _configuration through ConfigureNetwork, so it must be set first.
            return CreateSession(remoteNodeId, sidLocation, _adapterName);
        }

        /// <summary>
        /// Create a Session object using the XCP CAN protocol.
        /// </summary>
        /// <param name="commandId">The XCP CAN command ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedCommandId">Indicates whether the command ID is extended or not.</param>
        /// <param name="responseId">The XCP CAN response ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedResponseId">Indicates whether the response ID is extended or not.</param>
        /// <param name="sidLocation">The location of the device's SID file in DLL Installation XML format.</param>
        /// <returns>A session configured for XCP CAN protocol.</returns>
        public Session CreateXcpSession(uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, string sidLocation)
        {
            // Classic CAN XCP uses a single baud rate, unlike the CAN FD pair.
            _configuration = new XcpCanConfig(_baudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));

            // XCP has no node address, so the remote node id is empty.
            return CreateSession(string.Empty, sidLocation, _adapterName);
        }

        /// <summary>
        /// Create a Session object using the XCP CAN protocol with a password for security access.
        /// </summary>
        /// <param name="commandId">The XCP CAN command ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedCommandId">Indicates whether the command ID is extended or not.</param>
        /// <param name="responseId">The XCP CAN response ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedResponseId">Indicates whether the response ID is extended or not.</param>
        /// <param name="sidLocation">The location of the device's SID file in DLL Installation XML format.</param>
        /// <param name="password">Password to use when programming a protected application.</param>
        /// <param name="securityLevel">Security level to use when programming the device, if permitted.</param>
        /// <returns>A session configured for XCP CAN protocol.</returns>
        public Session CreateXcpSession(uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, string sidLocation, string password, int securityLevel)
        {
            // Same setup as the overload without credentials.
            _configuration = new XcpCanConfig(_baudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));

            // The credentials carry the security level and password into the session.
            return CreateSession(string.Empty, sidLocation, _adapterName, new SecurityCredentials(securityLevel, password));
        }

        /// <summary>
        /// Program a device using the XCP CAN protocol.
        /// </summary>
        /// <param name="filePath">The path to the application file to program into the device.</param>
        /// <param name="commandId">The XCP CAN command ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedCommandId">Indicates whether the command ID is extended or not.</param>
        /// <param name="responseId">The XCP CAN response ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedResponseId">Indicates whether the response ID is extended or not.</param>
        /// <param name="progressUpdated">Called to provide then Progress instances describing the loading progress (optional).</param>
        /// <param name="securityDllPath">The file path of the 32-bit security DLL. `null` for non-VEM devices.</param>
        public void ProgramDeviceXcp(string filePath, uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, Action<Progress> progressUpdated, string securityDllPath)
        {
            // Rebuilt on each call so an earlier CANopen setup is not reused.
            _configuration = new XcpCanConfig(_baudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));

            // No SID document is needed to load an application; the cast picks the provider
            // overload.
            using (var session = CreateSession(string.Empty, (ISidDocumentProvider)null, _adapterName))
            {
                // The session is disposed after loading, even when LoadApplication throws.
                session.LoadApplication(filePath, securityDllPath, progressUpdated);
            }
        }

        /// <summary>
        /// Program a device using the XCP CAN protocol with a password for security access.
        /// </summary>
        /// <param name="filePath">The path to the application file to program into the device.</param>
        /// <param name="commandId">The XCP CAN command ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedCommandId">Indicates whether the command ID is extended or not.</param>
        /// <param name="responseId">The XCP CAN response ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedResponseId">Indicates whether the response ID is extended or not.</param>
        /// <param name="progressUpdated">Called to provide then Progress instances describing the loading progress (optional).</param>
        /// <param name="securityDllPath">The file path of the 32-bit security DLL. `null` for non-VEM devices.</param>
        /// <param name="password">Password to use when programming a protected application. `null` for unprotected applications.</param>
        public void ProgramDeviceXcp(string filePath, uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, Action<Progress> progressUpdated, string securityDllPath, string password)
        {
            _configuration = new XcpCanConfig(_baudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));

            // Same flow as above, with the password passed through.
            using (var session = CreateSession(string.Empty, (ISidDocumentProvider)null, _adapterName))
            {
                session.LoadApplication(filePath, securityDllPath, password, progressUpdated);
            }
        }

        /// <summary>
        /// Program a device using the XCP CAN protocol.
        /// </summary>
        /// <param name="filePath">The path to the application file to program into the device.</param>
        /// <param name="commandId">The XCP CAN command ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedCommandId">Indicates whether the command ID is extended or not.</param>
        /// <param name="responseId">The XCP CAN response ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedResponseId">Indicates whether the response ID is extended or not.</param>
        /// <param name="progressAdapter">Provides an adapter for progress updates (optional).</param>
        /// <param name="securityDllPath">The file path of the 32-bit security DLL. `null` for non-VEM devices.</param>
        public void ProgramDeviceXcp(string filePath, uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, ProgressAdapter progressAdapter, string securityDllPath)
        {
            // A null adapter gives a null callback, which means no progress reports.
            ProgramDeviceXcp(filePath, commandId, isExtendedCommandId, responseId, isExtendedResponseId, progressAdapter?.ProgressAction, securityDllPath);
        }

        /// <summary>
        /// Program a device using the XCP CAN protocol.
        /// </summary>
        /// <param name="filePath">The path to the application file to program into the device.</param>
        /// <param name="commandId">The XCP CAN command ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedCommandId">Indicates whether the command ID is extended or not.</param>
        /// <param name="responseId">The XCP CAN response ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedResponseId">Indicates whether the response ID is extended or not.</param>
        /// <param name="progressAdapter">Provides an adapter for progress updates (optional).</param>
        /// <param name="securityDllPath">The file path of the 32-bit security DLL. `null` for non-VEM devices.</param>
        /// <param name="password">Password to use when programming a protected application. `null` for unprotected applications.</param>
        public void ProgramDeviceXcp(string filePath, uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, ProgressAdapter progressAdapter, string securityDllPath, string password)
        {
            // Passes the adapter's action on; a null adapter means no progress reports.
            ProgramDeviceXcp(filePath, commandId, isExtendedCommandId, responseId, isExtendedResponseId, progressAdapter?.ProgressAction, securityDllPath, password);
        }

        /// <summary>
        /// Program a device using the XCP CAN protocol.
        /// </summary>
        /// <param name="filePath">The path to the application file to program into the device.</param>
        /// <param name="commandId">The XCP CAN command ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedCommandId">Indicates whether the command ID is extended or not.</param>
        /// <param name="responseId">The XCP CAN response ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedResponseId">Indicates whether the response ID is extended or not.</param>
        /// <param name="progressUpdated">Called to provide then Progress instances describing the loading progress (optional).</param>
        [Obsolete("This method is deprecated and will be removed in a future version. Please use the other CanNetwork.ProgramDeviceXcp method.")]
        public void ProgramDeviceXcp(string filePath, uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, Action<Progress> progressUpdated)
        {
            // Passes a null security DLL path on to the overload that takes one.
            ProgramDeviceXcp(filePath, commandId, isExtendedCommandId, responseId, isExtendedResponseId, progressUpdated, null);
        }

        protected override void ConfigureNetwork(INetwork network)
        {
            // Uses whichever configuration the last Create or Program call stored; it is null if
            // none has run yet.
            _configuration.ConfigureNetwork(network);
        }
    }
}
