using System;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The user's application preferences, one store for the process, kept in a properties file
    /// in the user's application data. Partial: each topic adds its preferences in its own file.
    /// </summary>
    public partial class ApplicationProperties : PropertiesFile
    {
        private static readonly Lazy<ApplicationProperties> LazySingleton = new Lazy<ApplicationProperties>(() => new ApplicationProperties());

        public static ApplicationProperties Singleton => LazySingleton.Value;

        protected override string GetFilePath()
        {
            return Path.Combine(UserDataPath, "Application.properties");
        }

        protected override string GetPropertiesType()
        {
            return "Application";
        }

        /// <summary>
        /// Where data log files are kept when a tool names them without a folder.
        /// </summary>
        public string DataLogFileDirectory
        {
            get { return (string)GetProperty("DataLogFileDirectory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Data Logs")); }
            set { SetProperty("DataLogFileDirectory", value); }
        }

        /// <summary>
        /// False (the default) to identify a parameter by the last part of its name, true by its
        /// whole name.
        /// </summary>
        public bool UseFullParameterNameAsDefaultIdentifier
        {
            get { return (bool)GetProperty("UseFullParameterNameAsDefaultIdentifier", false); }
            set { SetProperty("UseFullParameterNameAsDefaultIdentifier", value); }
        }

        /// <summary>
        /// The text a new component or plot shows for the parameter, e.g. "Speed" for
        /// "Engine.Speed", or the whole name when so chosen.
        /// </summary>
        public LocalizedString DefaultParameterIdentifier(ToolParameterName toolParameterName)
        {
            var name = toolParameterName?.ParameterName;
            if (name == null)
            {
                return new LocalizedString(string.Empty);
            }
            return new LocalizedString(UseFullParameterNameAsDefaultIdentifier ? name.DisplayName : name.LastSubName);
        }
    }
}
