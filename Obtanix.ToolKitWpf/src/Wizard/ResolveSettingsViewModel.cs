using System;
using Obtanix.ToolKitWpf.Settings;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// Contains the settings members needed to resolve difference members between left and right
    /// </summary>
    public class ResolveSettingsViewModel : IDisposable
    {
        /// <summary>
        /// settingsAssociationPanelViewModel must not be null, because Dispose calls into it
        /// without a check.
        /// </summary>
        public ResolveSettingsViewModel(string resolveDifferencesMessage,
                                              SettingsAssociationPanelViewModel settingsAssociationPanelViewModel)
        {
            ResolveDifferencesMessage = resolveDifferencesMessage;
            SettingsAssociationPanelViewModel = settingsAssociationPanelViewModel;            
        }

        #region Members

        /// <summary>
        /// Combined source and target message showing how the source values used to update Target are different
        /// </summary>
        public string ResolveDifferencesMessage { get; }

        /// <summary>
        /// View model of the panel that shows the differences between source and target
        /// </summary>
        public SettingsAssociationPanelViewModel SettingsAssociationPanelViewModel { get; }

        #endregion Members

        #region IDisposable

        /// <summary>
        /// Disposes the panel view model that was passed in, so this object owns it. After Dispose,
        /// callers should not keep using it.
        /// </summary>
        public void Dispose()
        {
            SettingsAssociationPanelViewModel.Dispose();
        }

        #endregion IDisposable
    }
}
