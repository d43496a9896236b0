/*
 * Keeps a bindable menu of saved trend chart configurations in step with the user options store
 * while a tool document is open, and imports configurations from a user options file. Opening a
 * tool, whether new or existing, subscribes to the store's configuration collection and rebuilds
 * the menu. Closing unsubscribes and empties it, so the menu is filled only while a tool is open.
 * Each rebuild first disposes the old items. Imported configurations are renamed on a clash before
 * being added to the store, and while subscribed each add triggers another rebuild.
 */
using GongSolutions.Wpf.DragDrop.Utilities;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKit.ToolOptions.Services;
using Obtanix.ToolKitWpf.Commands;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ViewModels.Ribbon
{
    public class TrendingViewModel : INotifyPropertyChanged
    {
        private readonly FileManagementService _fileManagementService;
        private readonly Func<ITrendService> _trendServiceProvider;
        private readonly IUserInteraction _userInteraction;

        public event PropertyChangedEventHandler PropertyChanged;

        public TrendingViewModel(FileManagementService fileManagementService, Func<ITrendService> trendServiceProvider, IUserInteraction userInteraction)
        {
            _fileManagementService = fileManagementService;
            _trendServiceProvider = trendServiceProvider;
            _fileManagementService.NewToolDocumentOpened += ToolDocumentOpened;
            _fileManagementService.ToolDocumentOpened += ToolDocumentOpened;
            _fileManagementService.ToolDocumentClosed += ToolDocumentClosed;
            _userInteraction = userInteraction;

            TrendChartConfigurationMenuItems = new ObservableCollection<TrendChartConfigurationListItemSource>();
        }

        public ObservableCollection<TrendChartConfigurationListItemSource> TrendChartConfigurationMenuItems { get; }

        public void ImportConfigurations()
        {
            string configFilePath;
            // A false return, such as a cancelled prompt, does nothing. The prompt starts in the
            // tool document directory.
            if (_userInteraction.PromptForUserOptionsFile(out configFilePath, WpfApplicationProperties.Singleton.ToolDocumentFileDirectory, "Import trend chart configurations"))
            {
                // Any exception, from loading the file or from adding, shows one error message.
                // Configurations added before the failure stay in the store.
                try
                {
                    var options = (ToolUserOptions)new JsonFileService().LoadOptions(OptionsType.User, configFilePath);
                    foreach (var configuration in options.TrendChartConfigurations)
                    {
                        SetUniqueName(configuration);
                        UserOptionsStore.Singleton.Options.TrendChartConfigurations.Add(configuration);
                    }
                }
                catch
                {
                    _userInteraction.DisplayError("Error importing configurations", "Failed to import trend configurations. View the Diagnostics Log for more information.");
                }
            }
        }

        /// <summary>
        /// Renames the configuration in place when its name clashes, using a case-sensitive Equals.
        /// For example, if "Trend" and "Trend(0)" exist, the name tries "Trend(0)" and then settles
        /// on "Trend(1)".
        /// </summary>
        private void SetUniqueName(TrendChartConfiguration configuration)
        {
            if (!UserOptionsStore.Singleton.Options.TrendChartConfigurations.Any(config => config.ConfigurationName.Equals(configuration.ConfigurationName)))
            {
                return;
            }
            var baseName = configuration.ConfigurationName;
            // The suffix always builds on the original name, so it never stacks as in
            // "Trend(0)(1)".
            var index = 0;
            while (UserOptionsStore.Singleton.Options.TrendChartConfigurations.Any(config => config.ConfigurationName.Equals(configuration.ConfigurationName)))
            {
                configuration.ConfigurationName = string.Format("{0}({1})", baseName, index);
                index++;
            }
        }

        public bool IsToolOpen => (_fileManagementService.ToolDocument != null);

        private void ToolDocumentOpened()
        {
            // While subscribed, any change to the stored configurations, including imports,
            // rebuilds the menu.
            UserOptionsStore.Singleton.Options.TrendChartConfigurations.CollectionChanged += TrendChartConfigurationsCollectionChanged;

            SynchronizeMenuItems();
            SignalPropertyChanged(nameof(IsToolOpen));
        }

        private void ToolDocumentClosed(ToolDocument toolDocument)
        {
            UserOptionsStore.Singleton.Options.TrendChartConfigurations.CollectionChanged -= TrendChartConfigurationsCollectionChanged;

            ClearMenuItems();
            SignalPropertyChanged(nameof(IsToolOpen));
        }

        private void TrendChartConfigurationsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SynchronizeMenuItems();
        }

        private void SynchronizeMenuItems()
        {
            ClearMenuItems();

            // The provider is called on each rebuild. Only a TrendChartWindowService yields items,
            // so any other service leaves the menu empty.
            var trendService = _trendServiceProvider();

            if (trendService is TrendChartWindowService trendChartWindowService)
            {
                foreach (var configuration in new TrendChartConfigurations(UserOptionsStore.Singleton.Options).GetSavedConfigurations(true))
                {
                    // Each item's callback captures the service found in this rebuild.
                    TrendChartConfigurationMenuItems.Add(new TrendChartConfigurationListItemSource(configuration,
                        config =>
                        {
                            trendChartWindowService.ShowConfiguration(config);
                        }));
                }
            }
        }

        /// <summary>
        /// Disposing clears each item's callback before the collection itself is emptied.
        /// </summary>
        private void ClearMenuItems()
        {
            foreach (TrendChartConfigurationListItemSource item in TrendChartConfigurationMenuItems)
            {
                item.Dispose();
            }

            TrendChartConfigurationMenuItems.Clear();
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
