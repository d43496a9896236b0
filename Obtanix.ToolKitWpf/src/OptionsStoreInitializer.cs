/*
 * Loads the tool's option stores at startup: it first marks them NotLoaded, then loads user
 * options from the given file, and loads developer options only when the license given to the
 * constructor authorizes developer use. User options fall back to values migrated from the
 * application properties when the file is missing or loading throws, and to plain defaults if that
 * migration throws too, so the user store ends with a status of Loaded, Migrated or Default.
 * Developer options fall back straight to defaults. ResetOptions reverts to defaults and clears
 * the change flags without touching the load status.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Licensing;

namespace Obtanix.ToolKitWpf
{
    public class OptionsStoreInitializer
    {
        private readonly SynchronizationContext _synchronizingObject;
        /// <summary>
        /// Read once from the license in the constructor, so a later change of license state does
        /// not affect which stores this instance loads or resets.
        /// </summary>
        private readonly bool _isDeveloperLicenseAuthorized;

        public OptionsStoreInitializer(SynchronizationContext synchronizingObject, ILicenseProvider license)
        {
            _synchronizingObject = synchronizingObject;
            _isDeveloperLicenseAuthorized = license.IsDeveloperLicenseAuthorized;
        }

        /// <summary>
        /// Callers can read OptionsInitializationStatus afterwards to learn which path each store
        /// took.
        /// </summary>
        public void Initialize(string filePathAndName)
        {
            ResetToolOptionsLoadStatus();
            LoadUserOptions(filePathAndName);

            if (_isDeveloperLicenseAuthorized)
            {
                LoadDeveloperOptions(filePathAndName);
            }
        }

        public void ResetOptions()
        {
            UserOptionsStore.Singleton.LoadDefaultOptions();
            UserOptionsStore.Singleton.ResetOptionsHasChanges();

            if (_isDeveloperLicenseAuthorized)
            {
                DeveloperOptionsStore.Singleton.LoadDefaultOptions();
                DeveloperOptionsStore.Singleton.ResetOptionsHasChanges();
            }
        }

        private void ResetToolOptionsLoadStatus()
        {
            UserOptionsStore.Singleton.OptionsInitializationStatus = OptionsInitalizationStatus.NotLoaded;

            if (_isDeveloperLicenseAuthorized)
            {
                DeveloperOptionsStore.Singleton.OptionsInitializationStatus = OptionsInitalizationStatus.NotLoaded;
            }
        }

        private void LoadUserOptions(string filePathAndName)
        {
            try
            {
                // Any exception from the existence check or the file load is handled by the catch
                // below, which migrates from the application properties instead.
                if (UserOptionsStore.Singleton.OptionFileExists(filePathAndName))
                {
                    UserOptionsStore.Singleton.LoadOptionsFromFile(filePathAndName);
                    UserOptionsStore.Singleton.OptionsInitializationStatus = OptionsInitalizationStatus.Loaded;
                }
                else
                {
                    LoadUserOptionsFromWpfSettings();
                }

                UserOptionsStore.Singleton.Options.InitializeSynchronizer(_synchronizingObject); // options file load fails without this
            }
            catch (Exception)
            {
                // Prior version of <Save Tool As> deleted older customer option files. Load default options if stored option file is not found.
                LoadUserOptionsFromWpfSettings();
                UserOptionsStore.Singleton.Options.InitializeSynchronizer(_synchronizingObject); // options file load fails without this
            }
        }

        private void LoadDeveloperOptions(string filePathAndName)
        {
            try
            {
                // Unlike the user options path, no synchronizer is initialized for developer
                // options here.
                if (DeveloperOptionsStore.Singleton.OptionFileExists(filePathAndName))
                {
                    DeveloperOptionsStore.Singleton.LoadOptionsFromFile(filePathAndName);
                    DeveloperOptionsStore.Singleton.OptionsInitializationStatus = OptionsInitalizationStatus.Loaded;
                }
                else
                {
                    LoadDefaultDeveloperOptions();
                }
            }
            catch (Exception)
            {
                // Prior version of <Save Tool As> deleted older customer option files. Load default options if stored option file is not found.
                LoadDefaultDeveloperOptions();
            }
        }

        private void LoadDefaultDeveloperOptions()
        {
            DeveloperOptionsStore.Singleton.LoadDefaultOptions();
            DeveloperOptionsStore.Singleton.OptionsInitializationStatus = OptionsInitalizationStatus.Default;
        }

        private void LoadUserOptionsFromWpfSettings()
        {
            try
            {
                // Migrate data saved by a pre-6.7 version to User Options Store
                UserOptionsStore.Singleton.LoadDefaultOptions();

                // Default options are loaded first so that every field not copied here keeps its
                // default value.
                UserOptionsStore.Singleton.Options.LastUsedNetworkName = WpfApplicationProperties.Singleton.LastUsedNetworkName;
                UserOptionsStore.Singleton.Options.LastUsedCanNetworkName = WpfApplicationProperties.Singleton.LastUsedCanNetworkName;
                UserOptionsStore.Singleton.Options.UseDefaultPort = WpfApplicationProperties.Singleton.UseDefaultPort;
                // If any entry has a key that is not a string or a value that is not
                // INetworkProperties, the cast in GetNetworkProperties throws, and the catch below
                // discards the partial migration by reloading defaults.
                UserOptionsStore.Singleton.Options.NetworkProperties = GetNetworkProperties();

                UserOptionsStore.Singleton.OptionsInitializationStatus = OptionsInitalizationStatus.Migrated;
            }
            catch (Exception ex)
            {
                UserOptionsStore.Singleton.LoadDefaultOptions();
                UserOptionsStore.Singleton.OptionsInitializationStatus = OptionsInitalizationStatus.Default;
                System.Diagnostics.Trace.WriteLine("Loading User Options file from WpfApplicationProperties failed with message: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Converts the application properties' network table into a list, treating each enumerated
        /// item as a DictionaryEntry whose key is the network name and whose value is its
        /// properties. Example: a table with entries for two networks yields a list of two
        /// ToolOptionsNetworkProperties in enumeration order.
        /// </summary>
        private static List<ToolOptionsNetworkProperties> GetNetworkProperties()
        {
            var networkProperties = WpfApplicationProperties.Singleton.GetNetworkProperties();
            var networkPropertiesList = new List<ToolOptionsNetworkProperties>();

            foreach (var key in networkProperties)
            {
                var dict = (System.Collections.DictionaryEntry)key;
                var networkProp = new ToolOptionsNetworkProperties((string)dict.Key, (Obtanix.DataAccess.INetworkProperties)dict.Value);
                networkPropertiesList.Add(networkProp);
            }

            return networkPropertiesList;
        }
    }
}
