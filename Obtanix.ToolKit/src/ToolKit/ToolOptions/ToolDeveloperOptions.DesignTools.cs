using Newtonsoft.Json;

namespace Obtanix.ToolKit.ToolOptions
{
    public partial class ToolDeveloperOptions
    {
        private DesignToolsWindowOptions _designToolsWindow;

        /// <summary>
        /// How the design tools window was left (the tab shown).
        /// </summary>
        [JsonProperty]
        public DesignToolsWindowOptions DesignToolsWindow
        {
            get => _designToolsWindow ?? (DesignToolsWindow = new DesignToolsWindowOptions());
            private set
            {
                _designToolsWindow = value;
                _designToolsWindow.Changed = NotifyChanges;
            }
        }
    }
}
