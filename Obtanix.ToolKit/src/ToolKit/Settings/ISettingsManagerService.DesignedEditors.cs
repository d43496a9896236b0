using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    public partial interface ISettingsManagerService
    {
        /// <summary>
        /// The page shown by the designed editor of the view; null when none is open.
        /// </summary>
        Page GetCurrentSettingsEditorPage(SettingsView settingsView);

        /// <summary>
        /// Brings up the designed editor of the view (opening it for designing when it is not
        /// open), goes to the page (the first when null) and hands the editor, as the selection
        /// service of its components, to activated.
        /// </summary>
        void ActivateDesignedSettingsEditorToPage(SettingsView settingsView, Page page, Action<IComponentSelectionService> activated);

        /// <summary>
        /// The designed editor of the view as the selection service of its components; null when
        /// none is open.
        /// </summary>
        IComponentSelectionService ActivateDesignedSettingsEditorIfOpen(SettingsView settingsView);

        /// <summary>
        /// Opens the offline settings editor of the button on the device's parameters, at the
        /// page (the first when null).
        /// </summary>
        void ActivateOfflineSettingsEditor(OfflineEditorButtonDescriptor button, IParameterDocument parameterDocument, Page page);

        /// <summary>
        /// Opens the offline settings editor of the button for designing, at the page.
        /// </summary>
        void ActivateOfflineSettingsEditorForDesigning(OfflineEditorButtonDescriptor button, Page page, Action<IComponentSelectionService> activated);

        /// <summary>
        /// The open offline settings editor of the button as the selection service of its
        /// components; null when none is open.
        /// </summary>
        IComponentSelectionService ActivateOfflineSettingsEditorIfOpen(OfflineEditorButtonDescriptor button, Page page);
    }
}
