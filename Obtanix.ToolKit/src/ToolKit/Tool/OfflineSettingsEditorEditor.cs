using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides an editor which will activate the offline parameter browser window
    /// </summary>
    public class OfflineSettingsEditorEditor : UITypeEditor
    {
        /// <summary>
        /// Used to edit the collection for the current <see cref="OfflineEditorButton"/>.
        /// </summary>
        /// <remarks>
        /// Overridden from <see cref="UITypeEditor"/> .
        /// </remarks>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // A null value comes back as null and nothing opens.
            if (value == null)
            {
                return null;
            }

            // The instance must be an OfflineEditorButton; any other instance makes this cast
            // throw.
            OfflineEditorButton offlineEditorButton = (OfflineEditorButton)context.Instance;
            Settings.SettingsManagerService settingsManagerService = (ToolKit.Settings.SettingsManagerService)offlineEditorButton.GetService(typeof(Settings.SettingsManagerService));

            // Opens the offline settings editor for the button's descriptor; the value itself is
            // returned unchanged.
            settingsManagerService.ActivateOfflineSettingsEditorForDesigning(offlineEditorButton.Descriptor);

            return value;
        }

        /// <summary>
        /// Used to specify what kind of edit dialog to use.
        /// </summary>
        /// <remarks>
        /// Overriden from <see cref="UITypeEditor"/>.
        /// </remarks>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
