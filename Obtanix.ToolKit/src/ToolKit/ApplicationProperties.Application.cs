using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Where the properties file lives, change notices, and the folders and layout preferences
    /// the application's windows keep.
    /// </summary>
    public partial class ApplicationProperties : INotifyPropertyChanged
    {
        /// <summary>
        /// Keys of saved window positions.
        /// </summary>
        public static readonly string PropertiesWindowPosition = "PropertiesWindowPosition";
        public static readonly string DesignedSettingsWindowPosition = "DesignedSettingsWindowPosition";

        /// <summary>
        /// Keys of the folders the file dialogs start in; the names double as dialog labels.
        /// </summary>
        public static readonly string SettingsFilePath = "Settings files";

        private const string SidFileDirectoriesName = "SidFileDirectories";
        private const string NavigationHistoryPanelWidthName = "NavigationHistoryPanelWidth";

        private string _userDataPath;
        private string _commonDataPath;

        /// <summary>
        /// Raised with the property's key each time a property is set.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the list of SID file folders is replaced.
        /// </summary>
        public event Action SidFileDirectoriesChanged;

        /// <summary>
        /// How device settings are kept when an application is loaded into a device.
        /// </summary>
        public enum SettingsPreservationOption
        {
            PreserveAll,
            PreserveNonDefaults,
            DoNotPreserve
        }

        /// <summary>
        /// Where the SID builder takes a SID's specification from.
        /// </summary>
        public enum SidSourceOption
        {
            Legacy
        }

        /// <summary>
        /// The folder a file dialog starts in when no other is known: the user's documents.
        /// </summary>
        public static string DefaultFilePath => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// The folder of the user's properties file: the one given to Load, else
        /// %AppData%\Obtanix\ToolKit.
        /// </summary>
        public string UserDataPath => _userDataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obtanix", ToolKitApplication.ProductName);

        /// <summary>
        /// The folder of data shared by the machine's users: the one given to Load, else the
        /// application's common data folder.
        /// </summary>
        public string CommonDataPath => _commonDataPath ?? ToolKitApplication.CommonDataPath;

        /// <summary>
        /// Reads the properties file of the user data folder; the folders given are used from
        /// then on, also by Save.
        /// </summary>
        public void Load(string userDataPath, string commonDataPath)
        {
            _userDataPath = userDataPath;
            _commonDataPath = commonDataPath;
            Load();
        }

        /// <summary>
        /// Stores (and saves) the value, then tells the listeners its key.
        /// </summary>
        public override void SetProperty(string name, object value)
        {
            base.SetProperty(name, value);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The folder of the SID files the application keeps; searched before the SID file
        /// folders.
        /// </summary>
        public string SidFileCacheDirectory => Path.Combine(CommonDataPath, "SidFileCache");

        /// <summary>
        /// The further folders searched for SID files, in their order.
        /// </summary>
        public List<string> SidFileDirectories
        {
            get
            {
                var directories = GetProperty(SidFileDirectoriesName) as IEnumerable;
                return directories == null ? new List<string>() : directories.Cast<string>().ToList();
            }
            set
            {
                SetProperty(SidFileDirectoriesName, value == null ? null : new List<string>(value));
                SidFileDirectoriesChanged?.Invoke();
            }
        }

        /// <summary>
        /// The folder settings files are opened from and saved to; the default path when the
        /// stored folder no longer exists.
        /// </summary>
        public string SettingsFileDirectory
        {
            get
            {
                string directory = GetProperty(SettingsFilePath) as string;
                return directory == null || !Directory.Exists(directory) ? DefaultFilePath : directory;
            }
            set { SetProperty(SettingsFilePath, value); }
        }

        /// <summary>
        /// The width in pixels of the page history panel; null until one is saved. Kept as a
        /// double, as the WPF windows store it.
        /// </summary>
        public int? NavigationHistoryPanelWidth
        {
            get
            {
                object width = GetProperty(NavigationHistoryPanelWidthName);
                return width == null ? default(int?) : Convert.ToInt32(width);
            }
            set { SetProperty(NavigationHistoryPanelWidthName, value.HasValue ? (object)(double)value.Value : null); }
        }
    }
}
