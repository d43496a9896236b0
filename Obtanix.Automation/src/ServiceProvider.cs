using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using System;
using System.IO;
using Obtanix.ToolKit.Telemetry;
using static System.Environment;

namespace Obtanix.Automation
{
    /// <summary>
    /// Provides an IServiceProvider interface to support servlink integration.
    /// </summary>
    internal class ServiceProvider : IServiceProvider, INetworkPropertiesStore
    {
        private static ServiceProvider _singleton;
        public event System.Action NetworkPropertiesChanged;

        /// <summary>
        /// Creates the application common data directory if it does not already exist and returns the path.
        /// </summary>
        /// <returns>The application common data directory absolute filepath.</returns>
        private static string CommonDataPath
        {
            get
            {
                // This is a machine-wide folder, so creating it may need write access to common
                // application data.
                string commonFilesPath = Path.Combine(GetFolderPath(SpecialFolder.CommonApplicationData), "Obtanix", "ToolKit");
                if (!Directory.Exists(commonFilesPath))
                {
                    Directory.CreateDirectory(commonFilesPath);
                }
                return commonFilesPath;
            }
        }

        /// <summary>
        /// This initializer runs when the singleton is built, so the data folder is created then.
        /// </summary>
        private LibraryImageProvider _libraryImageProvider = new LibraryImageProvider(Path.Combine(CommonDataPath, "ImageLibraries"), new NullTelemetry());

        private ServiceProvider()
        {
        }

        public static ServiceProvider Singleton
        {
            get
            {
                // This lazy creation is not locked, so two threads can build two instances.
                if (_singleton == null)
                {
                    _singleton = new ServiceProvider();
                }
                return _singleton;
            }
        }

        /// <summary>
        /// Gets the requested service.
        /// </summary>
        /// <param name="serviceType"></param>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(INetworkPropertiesStore))
            {
                return this;
            }

            if (serviceType == typeof(LibraryImageProvider))
            {
                return _libraryImageProvider;
            }

            return null;
        }

        /// <summary>
        /// Gets the properties associated with the named network.
        /// </summary>
        /// <param name="networkName">The unique name of the network.</param>
        /// <param name="defaultProperties">Default values to apply.</param>
        /// <returns>Properties for the given network, or defaultProperties if there are none.</returns>
        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
        {
            // Nothing is stored, so the defaults are always returned and any saved properties are
            // lost.
            return defaultProperties;
        }

        /// <summary>
        /// Saves new network properties.
        /// </summary>
        /// <param name="networkName">The unique name of the network.</param>
        /// <param name="properties">The new network properties.</param>
        public void SaveNetworkProperties(string networkName, INetworkProperties properties)
        {
            //do nothing
        }

        /// <summary>
        /// Gets the name of the network that was last connected to, or null if there is none.
        /// </summary>
        /// <returns>The network name, or null.</returns>
        public string GetLastUsedNetworkName()
        {
            return null;
        }

        /// <summary>
        /// Gets the name of the CAN network that was last connected to, or null if there is none.
        /// </summary>
        /// <returns>The network name, or null.</returns>
        public string GetLastUsedCanNetworkName()
        {
            return null;
        }

    }
}
