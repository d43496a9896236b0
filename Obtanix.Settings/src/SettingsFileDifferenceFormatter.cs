using Obtanix.DataExporter;

namespace Obtanix.Settings
{
    /// <summary>
    /// The report a settings file comparison is exported to: the HTML difference report.
    /// </summary>
    public class SettingsFileDifferenceFormatter : HtmlSettingsFileDifferenceFormatter
    {
        public SettingsFileDifferenceFormatter(string exportFilePath, string numberFormat, int valueDifferencesCount, string referenceFileName, string otherFileName, int nameDifferencesCount)
            : base(exportFilePath, numberFormat, valueDifferencesCount, referenceFileName, otherFileName, nameDifferencesCount)
        {
        }
    }
}
