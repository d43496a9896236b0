/*
 * Chooses where network settings live depending on whether a tool is open: reads come from the
 * user options store while a tool is open and from the application properties otherwise. Writes
 * made while a tool is open go to both stores, so the application properties hold the latest
 * values once the tool closes; writes made with no tool open touch only the application
 * properties. UpdateToolStatus switches between the two modes and raises NetworkPropertiesChanged
 * so listeners re-read through the new source. One shared instance is created lazily on first
 * access to Singleton.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolOptions;

namespace Obtanix.ToolKitWpf
{
    public class NetworkPropertiesStore : INetworkPropertiesStore
    {
        private static readonly Lazy<NetworkPropertiesStore> LazySingleton = new Lazy<NetworkPropertiesStore>(() =>
            new NetworkPropertiesStore());

        /// <summary>
        /// False until UpdateToolStatus is called, so a fresh instance reads and writes the
        /// application properties only.
        /// </summary>
        private bool _isToolOpen;

        public static NetworkPropertiesStore Singleton => LazySingleton.Value;

        public event Action NetworkPropertiesChanged;

        private NetworkPropertiesStore() {}

        public bool UseDefaultPort
        {
            // Example: with a tool open, setting true writes both stores and later reads return
            // the user options value; after UpdateToolStatus(false), reads return the application
            // properties value, which the dual write also set to true.
            get => _isToolOpen ? UserOptionsStore.Singleton.Options.UseDefaultPort : WpfApplicationProperties.Singleton.UseDefaultPort;

            set
            {
                if (_isToolOpen)
                {
                    UserOptionsStore.Singleton.Options.UseDefaultPort = value;
                    WpfApplicationProperties.Singleton.UseDefaultPort = value;
                }
                else
                {
                    WpfApplicationProperties.Singleton.UseDefaultPort = value;
                }
            }
        }

        public string LastUsedNetworkName
        {
            get => _isToolOpen ? UserOptionsStore.Singleton.Options.LastUsedNetworkName : WpfApplicationProperties.Singleton.LastUsedNetworkName;

            set
            {
                if (_isToolOpen)
                {
                    UserOptionsStore.Singleton.Options.LastUsedNetworkName = value;
                    WpfApplicationProperties.Singleton.LastUsedNetworkName = value;
                }
                else
                {
                    WpfApplicationProperties.Singleton.LastUsedNetworkName = value;
                }
            }
        }

        public string LastUsedCanNetworkName
        {
            get => _isToolOpen ? UserOptionsStore.Singleton.Options.LastUsedCanNetworkName : WpfApplicationProperties.Singleton.LastUsedCanNetworkName;

            set
            {
                if (_isToolOpen)
                {
                    UserOptionsStore.Singleton.Options.LastUsedCanNetworkName = value;
                    WpfApplicationProperties.Singleton.LastUsedCanNetworkName = value;
                }
                else
                {
                    WpfApplicationProperties.Singleton.LastUsedCanNetworkName = value;
                }
            }
        }

        /// <summary>
        /// Follows the same routing as the properties, and defaultProperties is passed through to
        /// whichever store answers.
        /// </summary>
        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
        {
            return _isToolOpen ? UserOptionsStore.Singleton.GetNetworkProperties(networkName, defaultProperties) : WpfApplicationProperties.Singleton.GetNetworkProperties(networkName, defaultProperties);
        }

        public void SaveNetworkProperties(string networkName, INetworkProperties properties)
        {
            if (_isToolOpen)
            {
                UserOptionsStore.Singleton.SaveNetworkProperties(networkName, properties);
                WpfApplicationProperties.Singleton.SaveNetworkProperties(networkName, properties);
            }
            else
            {
                WpfApplicationProperties.Singleton.SaveNetworkProperties(networkName, properties);
            }
        }

        /// <summary>
        /// Raises the event even when the status did not change, and the handlers run on the
        /// caller's thread before this method returns.
        /// </summary>
        public void UpdateToolStatus(bool isToolOpen)
        {
            _isToolOpen = isToolOpen;
            NetworkPropertiesChanged?.Invoke();
        }

        public string GetLastUsedNetworkName()
        {
            return LastUsedNetworkName;
        }

        public string GetLastUsedCanNetworkName()
        {
            return LastUsedCanNetworkName;
        }
    }
}
