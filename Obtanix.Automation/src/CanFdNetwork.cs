using System;

using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.Automation
{
    /// <summary>
    /// Represents a network on a CAN or CAN FD bus.
    /// </summary>
    public class CanFdNetwork : Network
    {
        private readonly string _adapterName;
        /// <summary>
        /// Stored as the lower-level modes the CAN configuration types use.
        /// </summary>
        private readonly ArbitrationBaudRateMode _arbitratonBaudRate;
        private readonly DataBaudRateMode _dataBaudRate;
        /// <summary>
        /// Replaced by every Create or Program call and read later by ConfigureNetwork, so the
        /// instance holds only the most recent protocol setup.
        /// </summary>
        private INetworkConfiguration _configuration;

        /// <summary>
        /// The adapter name is not checked here; the baud rates are checked before conversion.
        /// </summary>
        internal CanFdNetwork(string adapterName, ArbitrationBaudRate arbitrationBaudRate, DataBaudRate dataBaudRate, IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            _adapterName = adapterName;

            // Enum.IsDefined rejects any integer cast to the enum that has no named member.
            if (!Enum.IsDefined(typeof(ArbitrationBaudRate), arbitrationBaudRate))
            {
                throw new ArgumentException("Arbitration baud rate is invalid.");
            }

            if (!Enum.IsDefined(typeof(DataBaudRate), dataBaudRate))
            {
                throw new ArgumentException("Data baud rate is invalid.");
            }

            // Conversion is by member name, so each public member needs a member of the same name
            // in the mode enum, or Parse throws.
            _arbitratonBaudRate = (ArbitrationBaudRateMode)Enum.Parse(typeof(ArbitrationBaudRateMode), arbitrationBaudRate.ToString());
            _dataBaudRate = (DataBaudRateMode)Enum.Parse(typeof(DataBaudRateMode), dataBaudRate.ToString());
        }

        /// <summary>
        /// Create a Session object using the XCP CAN FD protocol.
        /// </summary>
        /// <param name="commandId">The XCP CAN command ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedCommandId">Indicates whether the command ID is extended or not.</param>
        /// <param name="responseId">The XCP CAN response ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedResponseId">Indicates whether the response ID is extended or not.</param>
        /// <param name="sidLocation">The location of the device's SID file in DLL Installation XML format.</param>
        /// <returns>A session configured for XCP CAN FD protocol.</returns>
        public Session CreateXcpSession(uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, string sidLocation)
        {
            // The configuration must be set before CreateSession, which calls back into
            // ConfigureNetwork.
            _configuration = new XcpCanFdConfig(_arbitratonBaudRate, _dataBaudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));

            // XCP has no node address, so the remote node id is empty.
            return CreateSession(string.Empty, sidLocation, _adapterName);
        }

        /// <summary>
        /// Create a Session object using the XCP CAN FD protocol with a password for security access.
        /// </summary>
        /// <param name="commandId">The XCP CAN command ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedCommandId">Indicates whether the command ID is extended or not.</param>
        /// <param name="responseId">The XCP CAN response ID. File DllInformationAboutXcp.txt needs to be filled out for the device.</param>
        /// <param name="isExtendedResponseId">Indicates whether the response ID is extended or not.</param>
        /// <param name="sidLocation">The location of the device's SID file in DLL Installation XML format.</param>
        /// <param name="password">Password to use when programming a protected application.</param>
        /// <param name="securityLevel">Security level to use when programming the device, if permitted.</param>
        /// <returns>A session configured for XCP CAN FD protocol.</returns>
        public Session CreateXcpSession(uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, string sidLocation, string password, int securityLevel)
        {
            // Same setup as the overload without a password; only the session credentials differ.
            _configuration = new XcpCanFdConfig(_arbitratonBaudRate, _dataBaudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));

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
            // Built fresh on each call, so earlier session settings do not carry over.
            _configuration = new XcpCanFdConfig(_arbitratonBaudRate, _dataBaudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));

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
            _configuration = new XcpCanFdConfig(_arbitratonBaudRate, _dataBaudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));

            // Same as the overload above, with the password passed through to LoadApplication.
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

        protected override void ConfigureNetwork(INetwork network)
        {
            // Uses whichever configuration the last Create or Program call stored; it is null if
            // none has run yet.
            _configuration.ConfigureNetwork(network);
        }
    }
}
