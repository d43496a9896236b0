using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Property editor for the tool help file name.
    /// </summary>
    public class ToolHelpFileNameEditor : PropertyEditorBase
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public ToolHelpFileNameEditor()
        {
            // Set the default value template.
            ValueTemplate =
                (System.Windows.DataTemplate)(DataTemplatesDictionary["ToolHelpFileNameEditorTemplate"]);
        }

        #endregion
    }
}
