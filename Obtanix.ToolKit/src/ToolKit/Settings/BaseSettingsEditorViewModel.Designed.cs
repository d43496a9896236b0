using System;

namespace Obtanix.ToolKit.Settings
{
    public abstract partial class BaseSettingsEditorViewModel
    {
        private readonly Action<string> _onSaved;

        /// <summary>
        /// An editor whose settings file comes later (a designed editor opened on a view); onSaved
        /// is told the path of each save.
        /// </summary>
        protected BaseSettingsEditorViewModel(IUserInteraction userInteraction, SettingsEditorTitleFactory titleFactory, IGapApiService gapApiService,
            Action onClose, Action<string> onSaved, IServiceProvider serviceProvider, ISettingsActionProvider settingsActionProvider)
            : this(userInteraction, null, titleFactory, onClose, null, serviceProvider)
        {
            GapApiService = gapApiService;
            _onSaved = onSaved;
            SettingsActionProvider = settingsActionProvider;
        }

        /// <summary>
        /// Reaches the GAP application behind the settings; null where there is none.
        /// </summary>
        public IGapApiService GapApiService { get; }

        /// <summary>
        /// Runs the settings procedures (loading the file into a device) for the editor.
        /// </summary>
        public ISettingsActionProvider SettingsActionProvider { get; }
    }
}
