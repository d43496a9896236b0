/*
 * Holds the user's tool options behind a shared instance reached through Singleton, created by the
 * nested class. It loads and saves the options through the file service under the User kind and
 * keeps trend chart configurations built on the current Options object. It also stores per-network
 * properties inside the options, falling back to the last used CAN network's stored properties
 * when a CAN default is offered and nothing is stored for the requested name.
 */
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.ToolKit.ToolOptions.Services;
using Obtanix.ToolKitCore.ToolOptions;
using Obtanix.Utility;

namespace Obtanix.ToolKit.ToolOptions
{
    public class UserOptionsStore : OptionsStore, INetworkPropertiesStore
    {
        public static UserOptionsStore Singleton => Nested.Singleton;

        public ToolUserOptions Options { get; set; } = new ToolUserOptions();

        public event Action NetworkPropertiesChanged;

        private TrendChartConfigurations _trendChartConfigurations;
        /// <summary>
        /// Built on first read from the current Options. The load methods below rebuild it when
        /// they replace Options; assigning Options directly does not.
        /// </summary>
        public TrendChartConfigurations TrendChartConfigurations
        {
            get
            {
                if (_trendChartConfigurations == null)
                {
                    _trendChartConfigurations = new TrendChartConfigurations(Options);
                }
                return _trendChartConfigurations;
            }
            private set
            {
                _trendChartConfigurations = value;
            }
        }

        public void LoadOptionsFromFile(string filePath)
        {
            // If loading throws, Options, the configurations and HasChanges keep their previous
            // values.
            Options = (ToolUserOptions)FileService.LoadOptions(OptionsType.User, filePath);
            _trendChartConfigurations = new TrendChartConfigurations(Options);
            HasChanges = false;
        }

        public void SaveOptionsToFile(string filePath)
        {
            if (OptionsSaveRequired())
            {
                FileService.SaveOptions(OptionsType.User, Options, filePath);
            }
            // Cleared even when nothing was written; if SaveOptions throws, it is left as it was.
            HasChanges = false;
        }

        public bool OptionFileExists(string filePath)
        {
            return FileService.OptionFileExists(OptionsType.User, filePath);
        }

        private bool OptionsSaveRequired()
        {
            // Options initialized as defaults or from WPF are saved even without edits.
            return HasChanges || OptionsInitializationStatus == OptionsInitalizationStatus.InitializedDefault || OptionsInitializationStatus == OptionsInitalizationStatus.InitializedFromWpf;
        }

        public void LoadDefaultOptions()
        {
            Options = new ToolUserOptions();
            _trendChartConfigurations = new TrendChartConfigurations(Options);
        }

        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
        {
            // Reads the singleton's Options, not this instance's; the first entry whose name
            // matches exactly is returned.
            foreach (var item in Singleton.Options.NetworkProperties)
            {
                if (item.NetworkName == networkName)
                {
                    return item.Properties;
                }
            }
            // Example: "CAN2" has no entry and the default is CAN; if "CAN1" is the last used CAN
            // network with stored CAN properties, properties built from those are returned. Any
            // other default is returned as given.
            if (defaultProperties is Can.CanNetwork.NetworkProperties)
            {
                return GetLastUsedCanNetworkProperties(defaultProperties);
            }
            return defaultProperties;
        }

        private INetworkProperties GetLastUsedCanNetworkProperties(INetworkProperties defaultProperties)
        {
            var networkName = GetLastUsedCanNetworkName();
            if (!string.IsNullOrWhiteSpace(networkName) && CanNetworkPropertiesExists(networkName))
            {
                // The check above guarantees the nested lookup finds a stored entry, so it returns
                // from its loop without recursing again.
                return new Can.CanNetwork.NetworkProperties((Can.CanNetwork.NetworkProperties)GetNetworkProperties(networkName, defaultProperties));
            }
            return defaultProperties;
        }

        private bool CanNetworkPropertiesExists(string networkName)
        {
            var storedOptions = Singleton.Options.NetworkProperties.FirstOrDefault(x => x.NetworkName.Equals(networkName));
            if (storedOptions != null && storedOptions.Properties is Can.CanNetwork.NetworkProperties)
            {
                return true;
            }
            return false;
        }

        public void SaveNetworkProperties(string networkName, INetworkProperties properties)
        {
            bool storedOptionsFound = false;
            // Updates the first matching entry in place or appends one, so this method never adds
            // a name that is already present.
            foreach (var item in Singleton.Options.NetworkProperties)
            {
                if (item.NetworkName == networkName)
                {
                    item.Properties = properties;
                    storedOptionsFound = true;
                    break;
                }
            }

            if (!storedOptionsFound)
            {
                Singleton.Options.NetworkProperties.Add(new ToolOptionsNetworkProperties(networkName, properties));
            }
            Singleton.Options.NotifyChanges();
        }

        public string GetLastUsedNetworkName()
        {
            return Singleton.Options.LastUsedNetworkName;
        }

        public string GetLastUsedCanNetworkName()
        {
            return Singleton.Options.LastUsedCanNetworkName;
        }

        private class Nested
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }

            internal static readonly UserOptionsStore Singleton = new UserOptionsStore();
        }

        private static UserOptionsStore _instance = new UserOptionsStore();
    }
}
