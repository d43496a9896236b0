using System;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// The design tools window as the developer left it: the header of the tab shown ("Explorer"
    /// until another is chosen).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DesignToolsWindowOptions
    {
        public const string ExplorerTab = "Explorer";

        private string _selectedTab = ExplorerTab;

        [JsonProperty]
        public string SelectedTab
        {
            get => _selectedTab;
            set
            {
                _selectedTab = value ?? ExplorerTab;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Marks the options that hold this as changed, so they are saved.
        /// </summary>
        internal Action Changed { get; set; }
    }
}
