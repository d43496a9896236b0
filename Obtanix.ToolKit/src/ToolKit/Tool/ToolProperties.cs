/*
 * Holds a tool's descriptive settings in opted-in Json.NET fields. Each setter stores the value
 * and then raises PropertyChanged with the property's nameof. Listeners tell changes apart by that
 * name: the home page visibility controller, for example, reacts only to HideHomePage. The names
 * of the properties are therefore part of what listeners depend on.
 */
using System;
using Newtonsoft.Json;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// What a tool says about itself (name, version, description, help, home page options). A
    /// tool file stores it apart from the document, so a file list can read it without opening
    /// the whole tool. PropertyChanged gives the name of the property that changed.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ToolProperties
    {
        /// <summary>
        /// The text fields start as empty localized strings rather than null.
        /// </summary>
        [JsonProperty("ToolName")]
        private LocalizedString _toolName = new LocalizedString(string.Empty);

        [JsonProperty("Version")]
        private LocalizedString _version = new LocalizedString(string.Empty);

        [JsonProperty("Description")]
        private LocalizedString _description = new LocalizedString(string.Empty);

        /// <summary>
        /// Null until a help file is set.
        /// </summary>
        [JsonProperty("HelpFileName")]
        private string _helpFileName;

        [JsonProperty("HideHomePage")]
        private bool _hideHomePage;

        [JsonProperty("ShowPropertiesOnHomePage")]
        private bool _showPropertiesOnHomePage;

        [JsonProperty("LocalizationAddInName")]
        private string _localizationAddInName;

        [JsonProperty("IsQuickTool")]
        private bool _isQuickTool;

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of binary serialization, and
        /// OptIn keeps the event out of JSON.
        /// </summary>
        [field: NonSerialized]
        public event Action<string> PropertyChanged;

        public LocalizedString ToolName
        {
            get { return _toolName; }
            set { _toolName = value; Signal(nameof(ToolName)); }
        }

        public LocalizedString Version
        {
            get { return _version; }
            set { _version = value; Signal(nameof(Version)); }
        }

        public LocalizedString Description
        {
            get { return _description; }
            set { _description = value; Signal(nameof(Description)); }
        }

        public string HelpFileName
        {
            get { return _helpFileName; }
            set { _helpFileName = value; Signal(nameof(HelpFileName)); }
        }

        public bool HideHomePage
        {
            get { return _hideHomePage; }
            // Signals even when the value is unchanged, so listeners such as the home page
            // controller send visibility again.
            set { _hideHomePage = value; Signal(nameof(HideHomePage)); }
        }

        public bool ShowPropertiesOnHomePage
        {
            get { return _showPropertiesOnHomePage; }
            set { _showPropertiesOnHomePage = value; Signal(nameof(ShowPropertiesOnHomePage)); }
        }

        public string LocalizationAddInName
        {
            get { return _localizationAddInName; }
            set { _localizationAddInName = value; Signal(nameof(LocalizationAddInName)); }
        }

        public bool IsQuickTool
        {
            get { return _isQuickTool; }
            set { _isQuickTool = value; Signal(nameof(IsQuickTool)); }
        }

        private void Signal(string propertyName)
        {
            // With no subscribers, nothing happens.
            PropertyChanged?.Invoke(propertyName);
        }
    }
}
