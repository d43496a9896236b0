/*
 * Property editor whose value cell uses the SwitchablePanelEditorTemplate from the shared data
 * templates dictionary.
 */
using System.Windows;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class SwitchablePanelEditor : PropertyEditorBase
    {
        public SwitchablePanelEditor() 
        {
            ValueTemplate = (DataTemplate)DataTemplatesDictionary["SwitchablePanelEditorTemplate"];
        }
    }
}
