namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// The developer options of the open tool, kept in the tool's developer options file
    /// (<see cref="Services.JsonFileService.DeveloperOptionsFileExtension"/>) beside the tool file;
    /// reached through Singleton, as the user options are.
    /// </summary>
    public class DeveloperOptionsStore : OptionsStore
    {
        private static readonly DeveloperOptionsStore Instance = new DeveloperOptionsStore();

        private DeveloperOptionsStore()
        {
        }

        public static DeveloperOptionsStore Singleton => Instance;

        public ToolDeveloperOptions Options { get; private set; } = new ToolDeveloperOptions();

        /// <summary>
        /// A file that cannot be read leaves the options as they were; the caller falls back to
        /// the defaults.
        /// </summary>
        public void LoadOptionsFromFile(string filePath)
        {
            Options = (ToolDeveloperOptions)FileService.LoadOptions(OptionsType.Developer, filePath);
            HasChanges = false;
        }

        public void SaveOptionsToFile(string filePath)
        {
            if (HasChanges || Options.HasChanges || OptionsInitializationStatus == OptionsInitalizationStatus.InitializedDefault)
            {
                FileService.SaveOptions(OptionsType.Developer, Options, filePath);
            }

            HasChanges = false;
        }

        public bool OptionFileExists(string filePath)
        {
            return FileService.OptionFileExists(OptionsType.Developer, filePath);
        }

        public void LoadDefaultOptions()
        {
            Options = new ToolDeveloperOptions();
        }
    }
}
