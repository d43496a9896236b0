/*
 * Base for property editors that take their templates from a shared XAML resource dictionary
 * loaded through a relative component URI.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using System;
using System.Windows;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public abstract class PropertyEditorBase : PropertyEditor
    {
        /// <summary>
        /// Each read builds and loads a new dictionary, so callers receive no cached instance.
        /// </summary>
        protected ResourceDictionary DataTemplatesDictionary
        {
            get
            {
                var result = new ResourceDictionary
                {
                    Source = new Uri("/ToolKitWin;component/ToolDesigner/PropertyEditors/PropertyEditorDataTemplates.xaml", UriKind.Relative)
                };
                return result;
            }
        }
    }
}
