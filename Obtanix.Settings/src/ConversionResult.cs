using System.Linq;
using Obtanix.SettingsConversion;
using IUserMessages = Obtanix.SettingsConversion.IUserMessages;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// A settings file converted to a target SID, with the file it was converted from and what
    /// differs between the two.
    /// </summary>
    public class ConversionResult
    {
        public ConversionResult(SettingsFile settingsFile, SettingsFileDifference settingsFileDifference, ISidDocument targetSidDocument, SettingsFile originalSettingsFile)
        {
            SettingsFile = settingsFile;
            SettingsFileDifference = settingsFileDifference;
            TargetSidDocument = targetSidDocument;
            OriginalSettingsFile = originalSettingsFile;
        }

        public SettingsFile SettingsFile { get; }

        public SettingsFileDifference SettingsFileDifference { get; }

        public ISidDocument TargetSidDocument { get; }

        public SettingsFile OriginalSettingsFile { get; }

        /// <summary>True when every setting carried over could be converted to the target's data types.</summary>
        public bool TargetIsComplete => SettingsFileDifference.DataTypeDifferences.Count == 0;

        public bool CanCompleteConversion => TargetIsComplete;

        /// <summary>True when the target holds settings that the original file has no value for.</summary>
        public bool HasMissingTargetSettings => SettingsFileDifference.HasUnmatchedReferenceSettings;

        /// <summary>Gives the target settings that are still unmatched their initial values.</summary>
        public void CompleteConversion()
        {
            SettingsFile.AddSettingsWithInitialValues(SettingsFileDifference.UnmatchedReferenceSettings.Select(difference => difference.Descriptor).ToList(), TargetSidDocument);
            SettingsFile.UpdatePartialFlag(!SettingsFile.IncludesAllSettings(TargetSidDocument));
        }

        /// <summary>The settings comparison's name for completing the conversion.</summary>
        public void AddAllUnmappedSettings() => CompleteConversion();

        /// <summary>Settings that could not be converted are errors, settings the target drops are warnings.</summary>
        public void WriteWarningsAndErrors(IUserMessages userMessages)
        {
            foreach (var difference in SettingsFileDifference.DataTypeDifferences)
                userMessages.AddError("The setting " + difference);
            foreach (var difference in SettingsFileDifference.UnmatchedOtherSettings)
                userMessages.AddWarning("The setting " + difference.Name.DisplayName + " is not in " + TargetSidDocument.Specification + " and is left out.");
        }
    }
}
