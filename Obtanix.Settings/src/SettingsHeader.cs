using System;
using Newtonsoft.Json;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// What a settings file says about itself: the SID it was made for, its settings policy and
    /// the user's texts. It is written ahead of the settings, so a file's header can be read
    /// without its settings.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class SettingsHeader
    {
        public string SidSpecification { get; set; }

        public ApplicationIdentifier SidIdentifier { get; set; } = new ApplicationIdentifier();

        public string ApplicationDescription { get; set; }

        public bool StrictSpecificationCompatibility { get; set; }

        public PartialSettingsAllowed PartialSettingsCreationAllowed { get; set; }

        public bool IsPartial { get; set; }

        public string LoadMessage { get; set; }

        public bool ShowLoadMessageAsWarning { get; set; }

        public string Notes { get; set; }

        /// <summary>The header of a file not yet read or associated with a SID.</summary>
        public static SettingsHeader GetDefaultHeader()
        {
            return new SettingsHeader();
        }

        [JsonIgnore]
        public bool IsDefault => SidSpecification == null;

        public void RenderHeader(string fileName, IExportFormatter formatter, string additionalText)
        {
            var headerTable = new string[2, 4]
            {
                { "SID Specification", "SID Identifier", "Application", "Notes" },
                { SidSpecification, SidIdentifier.ToString(), ApplicationDescription, Notes },
            };
            formatter.RenderHeader(fileName, headerTable, additionalText);
        }
    }
}
