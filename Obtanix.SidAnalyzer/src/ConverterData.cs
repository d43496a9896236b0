namespace Obtanix.SidAnalyzer
{
    /// <summary>
    /// What one conversion needs to know: the target .sid file, the original settings' specification
    /// and the settings group that the original file holds ("No Groups" for all settings).
    /// </summary>
    public class ConverterData
    {
        public ConverterData(string targetSidFile, string sourceSidSpecification, string settingsGroup)
        {
            TargetSidFile = targetSidFile;
            SourceSidSpecification = sourceSidSpecification;
            SettingsGroup = settingsGroup;
        }

        /// <summary>
        /// A relative path is taken from the folder that holds this assembly, the settings-conversion folder.
        /// </summary>
        public string TargetSidFile { get; }

        public string SourceSidSpecification { get; }

        public string SettingsGroup { get; }
    }
}
