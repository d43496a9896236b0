using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink;
using Obtanix.Servlink.Serial;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.SidSelection;
using Obtanix.Utility;

namespace Obtanix.Automation
{
    /// <summary>
    /// Provides network access over serial.
    /// </summary>
    public class SerialNetwork : Network
    {
        /// <summary>
        ///The serial port
        /// </summary> 
        private string _port;

        /// <summary>
        /// the bautdrate
        /// </summary>
        private BaudRateMode _baudRate;

        /// <summary>
        /// Initializes serial network.
        /// </summary>
        internal SerialNetwork(string portName, SerialBaudRate baudRate, IServiceProvider serviceProvider) : base(serviceProvider)
        {
            _port = portName;
            // Undefined numeric values cast to SerialBaudRate are rejected before the name
            // mapping.
            if (!Enum.IsDefined(typeof(SerialBaudRate), baudRate))
            {
                throw new ArgumentException("Baud rate is invalid.");
            }
            // The mapping works by name, so every SerialBaudRate name must also exist in
            // BaudRateMode, or Enum.Parse throws.
            _baudRate = (BaudRateMode)Enum.Parse(typeof(BaudRateMode), baudRate.ToString());
        }

        /// <summary>
        /// Creates a new Session instance configured to perform Servlink operations over the mapped serial port.
        /// </summary>
        /// <param name="sidLocation">The absolute path to the device SID  file (archive or folder).</param>
        /// <param name="password">The security password to perform a write operation to the device.</param>
        /// <param name="securityLevel">The security level to use to perform the specified operation.</param>
        /// <returns>A new session instance.</returns>
        public Session CreateServlinkSession(string sidLocation, string password, int securityLevel)
        {
            // An empty device ID is passed, and the password and level are wrapped as security
            // credentials.
            return CreateSession(
                deviceId: string.Empty,
                sidPath: sidLocation,
                networkName: _port,
                securityCredentials: new SecurityCredentials(securityLevel, password));
        }

        /// <summary>
        /// Loads the specified application to the device connected to this network.
        /// </summary> 
        /// <param name="filePath">The absolute path to the application to load.</param>
        /// <param name="securityPasswordProvider">A class which provides passwords for newer app files.</param>
        /// <param name="progressUpdated">Callback for receiving progress indicators.</param>
        public void ProgramDeviceServlink(string filePath, ISecurityPasswordProvider securityPasswordProvider,
            Action<Progress> progressUpdated)
        {
            // No SID provider or credentials are given, and the session is disposed once the load
            // returns or throws.
            using (Session session = CreateSession(
                deviceId: string.Empty,
                sidProvider: null,
                networkName: _port,
                securityCredentials: null))
            {
                session.LoadApplication(filePath, securityPasswordProvider, progressUpdated);
            }
        }

        /// <summary>
        /// Loads the specified application to the device connected to this network.
        /// </summary> 
        /// <param name="filePath">The absolute path to the application to load.</param>
        /// <param name="securityPasswordProvider">A class which provides passwords for newer app files.</param>
        /// <param name="progressAdapter">Adapter for receiving progress indicators.</param>
        public void ProgramDeviceServlink(string filePath, ISecurityPasswordProvider securityPasswordProvider,
            ProgressAdapter progressAdapter)
        {
            // A null adapter gives a null progress callback.
            ProgramDeviceServlink(filePath, securityPasswordProvider, progressAdapter?.ProgressAction);
        }

        /// <param name="network">The network to configure.</param>
        protected override void ConfigureNetwork(INetwork network)
        {
            ((ServlinkSerialNetwork.NetworkProperties)network.Properties).BaudRateMode = _baudRate;
        }

        /// <summary>
        /// Gets the Baud rate mode for the given baud rate string
        /// </summary>
        /// <param name="baudRate">The Baud Rate string ex: 9600 or 1 MB</param>
        private BaudRateMode GetBaudRateMode(string baudRate)
        {
            // An empty input, or one that matches no name, gives the default BaudRateMode.
            BaudRateMode mode = default(BaudRateMode);

            if (string.IsNullOrEmpty(baudRate))
            {
                return mode;
            }

            string[] baudRates = Enum.GetNames(typeof(BaudRateMode));

            foreach (string currentBaudRate in baudRates)
            {
                // This is a substring match and the first name in enum order wins, so a short
                // input such as "9" may match an unintended mode.
                if (currentBaudRate.Contains(baudRate))
                {
                    mode = (BaudRateMode)Enum.Parse(typeof(BaudRateMode), currentBaudRate);
                    break;
                }
            }
            return mode;
        }
    }
}
