/*
 * Property grid editor that shows its value through the
 * "FilteredParameterDescriptorEditorTemplate" DataTemplate taken from the shared
 * DataTemplatesDictionary.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Obtanix.ToolKit;
using Obtanix.ToolKitWpf.Utility;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class FilteredParameterDescriptorEditor : PropertyEditorBase
    {
        #region Constructor

        public FilteredParameterDescriptorEditor()
        {
            ValueTemplate = (DataTemplate)DataTemplatesDictionary["FilteredParameterDescriptorEditorTemplate"];
        }

        #endregion
    }
}
