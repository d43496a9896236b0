using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink.Serial;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.LegacyUISerialization;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;

namespace Obtanix.Automation
{
    /// <summary>
    /// Provides network information.
    /// </summary>
    public abstract class Network : IDisposable, INetworksProvider
    {
        /// <summary>
        /// The service provider instance used by the automation assembly.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// The network available to the automation assembly.
        /// </summary>
        private NetworkCollection _networks;

        /// <summary>
        /// Set only when the requested network name is one of the machine's serial port names, and
        /// CreateNetworks offers serial networks only while it is non-null.
        /// </summary>
        private SharedSerialClient _sharedSerialClient;

        /// <summary>
        /// Installed as the process-wide context in the constructor, so the sessions and async save
        /// helpers post their work onto this one instance.
        /// </summary>
        private AutomationSynchronizationContext _synchronizationContext;

        /// <summary>
        /// Configures the network before a session is created on it.
        /// </summary>
        /// <param name="network">The network to configure.</param>
        protected abstract void ConfigureNetwork(INetwork network);

        /// <summary>
        /// Initializes the Network instance.
        /// </summary>
        /// <param name="serviceProvider">A service provider instance for use by the automation assembly.</param>
        public Network(IServiceProvider serviceProvider)
        {
            // Kept for the network collection and for every session, which all receive this same
            // provider.
            _serviceProvider = serviceProvider;
            _synchronizationContext = new AutomationSynchronizationContext();
            // This replaces whatever context SynchronizationContextProvider held before, so two
            // live Network instances would overwrite each other's context.
            SynchronizationContextProvider.Singleton.Context = _synchronizationContext;
        }

        /// <summary>
        /// Disposes of the network
        /// </summary>
        public void Dispose()
        {
            // The shared serial client is closed before the networks built on it are disposed.
            if (_sharedSerialClient != null)
            {
                _sharedSerialClient.Close();
                _sharedSerialClient = null;
            }
            if (_networks != null)
            {
                foreach (INetwork network in _networks)
                {
                    network.Dispose();
                }
                _networks = null;
            }
            // The global context is cleared before the context object is disposed, so no new work
            // is handed to a disposed context.
            SynchronizationContextProvider.Singleton.Context = null;
            if (_synchronizationContext != null)
            {
                _synchronizationContext.Dispose();
                _synchronizationContext = null;
            }
        }

        /// <summary>
        /// Gets the network collection, creating it on first use.
        /// </summary>
        private NetworkCollection GetNetworks()
        {
            // The collection is built lazily, so CreateNetworks only runs after GetNetwork has had
            // the chance to activate the shared serial client.
            if (_networks == null)
            {
                _networks = NetworkCollection.CreateNetworks(this, _serviceProvider);
            }
            return _networks;
        }

        /// <summary>
        /// Returns a INetwork with the specified name. 
        /// </summary>
        /// <param name="networkName">The unique name of the network.</param>
        /// <exception cref="ArgumentException">
        /// Thrown if there is no INetwork instance available for named argument.
        /// </exception>
        private INetwork GetNetwork(string networkName)
        {
            // The shared serial host is activated only for a real serial port name, and this must
            // happen before the collection is first built, or the collection holds no serial
            // networks.
            if (SerialPort.GetPortNames().Contains(networkName))
            {
                // Each call with a port name activates the host again and replaces the previous
                // client without closing it.
                _sharedSerialClient = SharedSerialHostActivation.ActivateHostSync(SynchronizationContextProvider.Singleton.Context);
            }

            NetworkCollection networks = GetNetworks();
            INetwork network = networks[networkName];
            // A name that is known but cannot connect fails the same way as an unknown name.
            if (network == null || !network.CanConnect)
            {
                throw new ArgumentException("The specified network is not available", "networkName=" + networkName);
            }

            return network;
        }

        /// <summary>
        /// Creates a new Session instance.
        /// </summary>
        /// <param name="deviceId">The active device ID.</param>
        /// <param name="sidPath">The absolute path for the configured SID.</param>
        /// <param name="networkName">The network used to connect to the session.</param>
        /// <param name="securityCredentials">The security credentials used to unlock security.</param>
        /// <returns>A new Session instance.</returns>
        /// <exception cref="ArgumentException">
        /// Thrown when "deviceId" or "sidPath" are invalid arguments.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Thrown when "networkName" or "securityCredentials" are null or empty.
        /// </exception>
        protected Session CreateSession(string deviceId, string sidPath, string networkName, object securityCredentials = null)
        {
            // A path ending in .wstool is opened as a sealed tool file, and any other path must be
            // an existing folder.
            return CreateSession(deviceId, GetSidDocumentProvider(sidPath), networkName, securityCredentials);
        }

        /// <summary>
        /// Same as the overload above, with trustUnrecognizedFingerprint passed on to the session.
        /// </summary>
        protected Session CreateSession(string deviceId, string sidPath, string networkName, object securityCredentials, bool trustUnrecognizedFingerprint)
        {
            return CreateSession(deviceId, GetSidDocumentProvider(sidPath), networkName, securityCredentials, trustUnrecognizedFingerprint);
        }

        /// <summary>
        /// Creates a new Session instance.
        /// </summary>
        /// <param name="deviceId">The active device ID.</param>
        /// <param name="sidProvider">An indicator to get the SID for the session.</param>
        /// <param name="networkName">The network used to connect to the session.</param>
        /// <param name="securityCredentials">The security credentials used to unlock security.</param>
        /// <returns>A new Session instance.</returns>
        /// <exception cref="ArgumentException">
        /// Thrown when "deviceId" or "sidPath" are invalid arguments.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Thrown when "networkName" or "securityCredentials" are null or empty.
        /// </exception>
        protected Session CreateSession(string deviceId, ISidDocumentProvider sidProvider, string networkName,
            object securityCredentials = null)
        {
            // The network is looked up and configured before the session is built on it.
            INetwork network = CreateNetwork(networkName);

            Session session = new Session(network, deviceId, sidProvider, securityCredentials, _serviceProvider, SynchronizationContextProvider.Singleton.Context);

            // Session construction reports failure through its Exception property instead of
            // throwing, so it is rethrown here and no failed session reaches the caller.
            if (session.Exception != null)
            {
                throw session.Exception;
            }

            return session;
        }

        /// <summary>
        /// Same as the overload above, with trustUnrecognizedFingerprint passed on to the Session
        /// constructor.
        /// </summary>
        protected Session CreateSession(string deviceId, ISidDocumentProvider sidProvider, string networkName,
            object securityCredentials, bool trustUnrecognizedFingerprint)
        {
            INetwork network = CreateNetwork(networkName);

            Session session = new Session(network, deviceId, sidProvider, securityCredentials, _serviceProvider, trustUnrecognizedFingerprint, SynchronizationContextProvider.Singleton.Context);

            if (session.Exception != null)
            {
                throw session.Exception;
            }

            return session;
        }

        private INetwork CreateNetwork(string networkName)
        {
            INetwork network = GetNetwork(networkName);
            // Subclass settings such as the baud rate are applied to the network before any
            // session uses it.
            ConfigureNetwork(network);
            return network;
        }

        private ISidDocumentProvider GetSidDocumentProvider(string sidPath)
        {
            if (IsSealedToolPath(sidPath))
            {
                return SidProviderFromSealedTool(sidPath, _serviceProvider);
            }

            return SidProviderFromFolder(sidPath);
        }

        private static bool IsSealedToolPath(string sidFilePath)
        {
            // The extension match ignores case, so "Tool.WSTOOL" is treated as a sealed tool.
            return (Path.HasExtension(sidFilePath) && Path.GetExtension(sidFilePath).Equals(".wstool", StringComparison.InvariantCultureIgnoreCase));
        }

        private static ISidDocumentProvider SidProviderFromFolder(string sidFilePath)
        {
            if (!Directory.Exists(sidFilePath))
            {
                throw new ArgumentException("Invalid SID folder path: " + sidFilePath);
            }

            // Only the one folder is searched for SID documents.
            return new SidFileStore(null, new string[] { sidFilePath });
        }

        private static ISidDocumentProvider SidProviderFromSealedTool(string sidFilePath, IServiceProvider serviceProvider)
        {
            if (!File.Exists(sidFilePath))
            {
                throw new ArgumentException("Invalid sealed tool path: " + sidFilePath);
            }

            ILegacyUIDeserializer uiDeserializer = new LegacyUIDeserializer();

            // The tool name is the file name without its extension, so "C:\x\Press.wstool" gives
            // "Press".
            return SealedToolDocument.Open(
                toolFileName: sidFilePath,
                toolDocumentName: Path.GetFileNameWithoutExtension(sidFilePath),
                legacyDeserializer: uiDeserializer,
                serviceProvider: serviceProvider);
        }

        /// <summary>
        /// The propertiesStore argument is not used; the store is taken from the service provider.
        /// An empty list is returned while no shared serial client has been activated.
        /// </summary>
        public IEnumerable<INetwork> CreateNetworks(INetworkPropertiesStore propertiesStore)
        {
            List<INetwork> networks = new List<INetwork>();
            INetworkPropertiesStore storeService = (INetworkPropertiesStore)_serviceProvider.GetService(typeof(INetworkPropertiesStore));

            if (_sharedSerialClient != null)
            {
                networks.AddRange(ServlinkSerialNetwork.CreateNetworks(storeService, _sharedSerialClient));
            }

            return networks;
        }

        /// <summary>
        /// Only Servlink serial networks are claimed by this provider.
        /// </summary>
        public bool IsProvidedNetwork(INetwork network)
        {
            return network is ServlinkSerialNetwork;
        }
    }
}
