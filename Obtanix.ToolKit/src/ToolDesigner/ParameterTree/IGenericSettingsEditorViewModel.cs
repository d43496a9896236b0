using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// The generic settings editor as its views see it: the settings tree, the name space
    /// selected in it and the panel of that name space's settings.
    /// </summary>
    public interface IGenericSettingsEditorViewModel
    {
        GenericSettingsTree SettingsParametersTree { get; }

        GenericSettingsTreeNode SelectedTreeNode { get; set; }

        SettingsEditorPanelViewModel SettingsEditorPanelViewModel { get; }
    }
}
