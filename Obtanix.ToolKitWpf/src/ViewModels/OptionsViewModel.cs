using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Obtanix.Localize;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Mru;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKitWpf.Views;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// The application's options (the user's preferences in the application properties): how
    /// many recently used files the menus list, the default number format, the colour theme, the
    /// folders the file dialogs start in, the language, the defaults of new plots and data logs,
    /// the default load message of partial settings files, and the default columns and legends.
    /// A change takes effect, and is kept, at once.
    /// </summary>
    public class OptionsViewModel : INotifyPropertyChanged
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly WpfApplicationProperties _properties;
        private IUserInteraction _userInteraction;
        private FileLocation _selectedFileLocation;

        public OptionsViewModel(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _properties = WpfApplicationProperties.Singleton;
            FileLocations = new List<FileLocation>
            {
                new FileLocation(WpfApplicationProperties.ToolDocumentFilePath, () => _properties.ToolDocumentFileDirectory, path => _properties.ToolDocumentFileDirectory = path),
                new FileLocation(WpfApplicationProperties.SettingsFilePath, () => _properties.SettingsFileDirectory, path => _properties.SettingsFileDirectory = path),
                new FileLocation(WpfApplicationProperties.ApplicationFilePath, () => _properties.ApplicationFileDirectory, path => _properties.ApplicationFileDirectory = path),
                new FileLocation(WpfApplicationProperties.ObjectFilePath, () => _properties.ObjectFileDirectory, path => _properties.ObjectFileDirectory = path),
                new FileLocation(WpfApplicationProperties.SidSpecFilePath, () => _properties.SidSpecFileDirectory, path => _properties.SidSpecFileDirectory = path),
                new FileLocation(WpfApplicationProperties.ImageFilePath, () => _properties.ImageFileDirectory, path => _properties.ImageFileDirectory = path),
                new FileLocation(WpfApplicationProperties.GapFilePath, () => _properties.GapFileDirectory, path => _properties.GapFileDirectory = path),
                new FileLocation(DataLogFilePath, () => ApplicationProperties.Singleton.DataLogFileDirectory, path => ApplicationProperties.Singleton.DataLogFileDirectory = path)
            };
            _selectedFileLocation = FileLocations[0];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The label of the folder of the data logs a tool's trend charts write.
        /// </summary>
        public static readonly string DataLogFilePath = "Data log files";

        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }

        #region Recently used files

        public int RecentToolsCount
        {
            get { return _properties.ToolMruCount ?? 0; }
            set
            {
                _properties.ToolMruCount = value;
                UpdateMruMenu(FileManagementService?.ToolMruViewModel, value);
                SignalPropertyChanged(nameof(RecentToolsCount));
            }
        }

        public int RecentSettingsCount
        {
            get { return _properties.SettingsMruCount ?? 0; }
            set
            {
                _properties.SettingsMruCount = value;
                UpdateMruMenu(FileManagementService?.SettingsMruViewModel, value);
                SignalPropertyChanged(nameof(RecentSettingsCount));
            }
        }

        public int RecentDataLogsCount
        {
            get { return _properties.DataLogMruCount ?? 0; }
            set
            {
                _properties.DataLogMruCount = value;
                UpdateMruMenu(FileManagementService?.DataLogMruViewModel, value);
                SignalPropertyChanged(nameof(RecentDataLogsCount));
            }
        }

        #endregion

        #region Number format

        public IEnumerable<NumberFormat.NumberFormats> NumberFormatTypes => (NumberFormat.NumberFormats[])Enum.GetValues(typeof(NumberFormat.NumberFormats));

        /// <summary>
        /// The kind of the default number format of new plots and values.
        /// </summary>
        public NumberFormat.NumberFormats NumberFormatType
        {
            get { return _properties.DefaultNumberFormat.NumberFormatType; }
            set
            {
                _properties.DefaultNumberFormat = new NumberFormat(value, _properties.DefaultNumberFormat.Precision);
                SignalPropertyChanged(nameof(NumberFormatType));
                SignalPropertyChanged(nameof(NumberFormatUnits));
                SignalPropertyChanged(nameof(HasNumberFormatPrecision));
            }
        }

        public int NumberFormatPrecision
        {
            get { return (int)_properties.DefaultNumberFormat.Precision; }
            set
            {
                _properties.DefaultNumberFormat = new NumberFormat(_properties.DefaultNumberFormat.NumberFormatType, (uint)Math.Max(0, value));
                SignalPropertyChanged(nameof(NumberFormatPrecision));
            }
        }

        /// <summary>
        /// The automatic format picks its own digits.
        /// </summary>
        public bool HasNumberFormatPrecision => NumberFormatType != NumberFormat.NumberFormats.Auto;

        /// <summary>
        /// What the precision counts for the kind of format.
        /// </summary>
        public string NumberFormatUnits
        {
            get
            {
                switch (NumberFormatType)
                {
                    case NumberFormat.NumberFormats.Standard:
                        return "significant digits";
                    case NumberFormat.NumberFormats.Auto:
                        return string.Empty;
                    default:
                        return "decimal places";
                }
            }
        }

        #endregion

        #region Colour theme and language

        public IEnumerable<string> ColorThemes => ThemeSwitcher?.Themes ?? Enumerable.Empty<string>();

        public string ColorTheme
        {
            get { return ThemeSwitcher?.CurrentTheme ?? _properties.ColorTheme; }
            set
            {
                // A list that lets go of its selection (as its window closes) chooses no theme.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                if (ThemeSwitcher != null)
                {
                    ThemeSwitcher.CurrentTheme = value;
                }
                _properties.ColorTheme = value;
                SignalPropertyChanged(nameof(ColorTheme));
            }
        }

        /// <summary>
        /// The languages of the open tool's resource files (the default locale first); the
        /// current language alone while no tool with resources is open.
        /// </summary>
        public CultureInfo[] Cultures => LocalizationProvider.ResourceLocalesAvailable
            ? LocalizationProvider.ResourceLocales
            : new[] { LocalizationProvider.CurrentCulture };

        /// <summary>
        /// The language the tools are shown in; a choice is kept for the next start, and the user
        /// is not asked again when a tool opens.
        /// </summary>
        public CultureInfo Culture
        {
            get { return LocalizationProvider.CurrentCulture; }
            set
            {
                if (value == null)
                {
                    return;
                }
                LocalizationProvider.CurrentCulture = value;
                _properties.CurrentCulture = value;
                _properties.UserPromptedToSetCurrentCulture = true;
                SignalPropertyChanged(nameof(Culture));
            }
        }

        #endregion

        #region File locations

        /// <summary>
        /// The folders the file dialogs start in, and the folder of the data logs of trend charts.
        /// </summary>
        public IList<FileLocation> FileLocations { get; }

        public FileLocation SelectedFileLocation
        {
            get { return _selectedFileLocation; }
            set
            {
                _selectedFileLocation = value;
                SignalPropertyChanged(nameof(SelectedFileLocation));
            }
        }

        /// <summary>
        /// Where the data logs of a tool's trend charts go when the tool names no folder.
        /// </summary>
        public string ToolDataLogFileLocation => "Trend chart data logs are written to " + ApplicationProperties.Singleton.DataLogFileDirectory;

        public bool CanModifyFileLocation()
        {
            return SelectedFileLocation != null;
        }

        public void ModifyFileLocation()
        {
            if (!CanModifyFileLocation())
            {
                return;
            }
            if (_userInteraction.PromptForFolderPath(out string folderPath, SelectedFileLocation.Path))
            {
                SelectedFileLocation.Path = folderPath;
                SignalPropertyChanged(nameof(ToolDataLogFileLocation));
            }
        }

        #endregion

        #region Plots and data logs

        public IEnumerable<Plot.VerticalAxisPosition> PlotScalePositions => (Plot.VerticalAxisPosition[])Enum.GetValues(typeof(Plot.VerticalAxisPosition));

        /// <summary>
        /// Where a new plot's scale is shown.
        /// </summary>
        public Plot.VerticalAxisPosition PlotScalePosition
        {
            get { return _properties.DefaultPlotScalePosition; }
            set
            {
                _properties.DefaultPlotScalePosition = value;
                SignalPropertyChanged(nameof(PlotScalePosition));
            }
        }

        /// <summary>
        /// Ask, merge into one data log, or overlay; the other names of the enumeration are
        /// aliases of these.
        /// </summary>
        public IEnumerable<DataLogFileOpenAction> DataLogFileOpenActions => new[]
        {
            DataLogFileOpenAction.AlwaysPrompt, DataLogFileOpenAction.Open, DataLogFileOpenAction.Overlay
        };

        /// <summary>
        /// What opening data log files while one is shown does.
        /// </summary>
        public DataLogFileOpenAction DataLogFileOpenAction
        {
            get { return _properties.DefaultDataLogFileOpenAction; }
            set
            {
                _properties.DefaultDataLogFileOpenAction = value;
                SignalPropertyChanged(nameof(DataLogFileOpenAction));
            }
        }

        /// <summary>
        /// Edits the default legends of trend charts and data logs; kept when the dialog closes.
        /// </summary>
        public void ModifyPlotLegendConfiguration()
        {
            using (var plotLegendConfiguration = new PlotLegendConfigurationViewModel())
            {
                _userInteraction.ShowDialog(plotLegendConfiguration);
                plotLegendConfiguration.SaveConfigurations();
            }
        }

        /// <summary>
        /// Edits the default columns of data grids; kept when the dialog closes.
        /// </summary>
        public void ModifyDataGridColumnsConfiguration()
        {
            var columnsConfiguration = new DataGridColumnsConfigurationViewModel();
            _userInteraction.ShowDialog(columnsConfiguration);
            columnsConfiguration.SaveConfiguration();
        }

        #endregion

        #region Settings

        /// <summary>
        /// The message a new partial settings file shows when it is loaded into a device.
        /// </summary>
        public string DefaultPartialSettingsFileLoadMessage
        {
            get { return _properties.DefaultLoadSettingsMessage; }
            set
            {
                _properties.DefaultLoadSettingsMessage = value;
                SignalPropertyChanged(nameof(DefaultPartialSettingsFileLoadMessage));
            }
        }

        /// <summary>
        /// Edits the default columns of the settings editors; kept when the dialog closes.
        /// </summary>
        public void ModifySettingsColumnsConfiguration()
        {
            var columnsConfiguration = new SettingsColumnsConfigurationViewModel();
            _userInteraction.ShowDialog(columnsConfiguration);
            columnsConfiguration.SaveConfiguration();
        }

        #endregion

        private FileManagementService FileManagementService => (FileManagementService)_serviceProvider.GetService(typeof(FileManagementService));

        private IThemeSwitcher ThemeSwitcher => (IThemeSwitcher)_serviceProvider.GetService(typeof(IThemeSwitcher));

        /// <summary>
        /// The menu keeps and shows as many files as the option says from now on.
        /// </summary>
        private static void UpdateMruMenu<T>(MruMenuViewModel<T> mruMenu, int count) where T : FileMruItem
        {
            if (mruMenu == null)
            {
                return;
            }
            mruMenu.MruCount = count;
            mruMenu.DisplayableCount = count;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A folder of the options, named as the application properties name it.
        /// </summary>
        public class FileLocation : INotifyPropertyChanged
        {
            private readonly Func<string> _getPath;
            private readonly Action<string> _setPath;

            public FileLocation(string name, Func<string> getPath, Action<string> setPath)
            {
                Name = name;
                _getPath = getPath;
                _setPath = setPath;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public string Name { get; }

            public string Path
            {
                get { return _getPath(); }
                set
                {
                    _setPath(value);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Path)));
                }
            }
        }
    }
}
