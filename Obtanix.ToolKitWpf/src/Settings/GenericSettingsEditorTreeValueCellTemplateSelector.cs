/*
 * Picks the WPF data template for a settings tree value cell from the kind of row descriptor
 * behind the cell's leaf node. Each descriptor type maps to a named template in a XAML resource
 * dictionary, and the first matching type wins. Cells that are not leaf nodes, or whose descriptor
 * matches none of the listed types, get no template from this selector.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Template selector for the value cell of the generic settings editor tree.
    /// </summary>
    public class GenericSettingsEditorTreeValueCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each access builds and loads a new dictionary from the relative component URI, so every
        /// template lookup below reads a freshly loaded dictionary rather than a cached one.
        /// </summary>
        private ResourceDictionary GenericSettingsEditorTreeDataTemplatesDictionary => new ResourceDictionary() { Source = new System.Uri("/ToolKitWin;component/Settings/GenericSettingsEditorTree/GenericSettingsEditorTreeDataTemplates.xaml", System.UriKind.Relative) };

        /// <summary>
        /// Selects a data template for the tree view cell given the cell's model
        /// data and container.
        /// </summary>
        /// <param name="item">Cell data model.</param>
        /// <param name="container">Cell container.</param>
        /// <returns>Data template to display the tree view cell.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The cell model is read from the container's Content, not from the item argument, so
            // a container that is not a ContentPresenter yields null.
            if (container is ContentPresenter contentPresenter && contentPresenter.Content is GenericSettingsEditorLeafNode editorLeafNode)
            {
                // Checks run in order and return on the first match, so a descriptor type that
                // matched more than one check would get the earliest template.
                if (editorLeafNode.RowDescriptorViewModel.Descriptor is DataGridArrayRowDescriptor)
                {
                    return (DataTemplate)this.GenericSettingsEditorTreeDataTemplatesDictionary["ArrayValueCellTemplate"];
                }

                // Lookup tables, logic managers and structures all share one composite template
                // instead of having a value template each.
                if (editorLeafNode.RowDescriptorViewModel.Descriptor is DataGridLookupTable2DRowDescriptor ||
                    editorLeafNode.RowDescriptorViewModel.Descriptor is DataGridLookupTable3DRowDescriptor ||
                    editorLeafNode.RowDescriptorViewModel.Descriptor is DataGridLogicManagerRowDescriptor ||
                    editorLeafNode.RowDescriptorViewModel.Descriptor is DataGridStructureRowDescriptor)
                {
                    return (DataTemplate)this.GenericSettingsEditorTreeDataTemplatesDictionary["CompositeCellTemplate"];
                }

                if (editorLeafNode.RowDescriptorViewModel.Descriptor is DataGridNumericRowDescriptor)
                {
                    return (DataTemplate)this.GenericSettingsEditorTreeDataTemplatesDictionary["NumericValueCellTemplate"];
                }

                if (editorLeafNode.RowDescriptorViewModel.Descriptor is DataGridStringRowDescriptor)
                {
                    return (DataTemplate)this.GenericSettingsEditorTreeDataTemplatesDictionary["StringValueCellTemplate"];
                }

                if (editorLeafNode.RowDescriptorViewModel.Descriptor is DataGridEnumerationRowDescriptor)
                {
                    return (DataTemplate)this.GenericSettingsEditorTreeDataTemplatesDictionary["EnumerationValueCellTemplate"];
                }

                if (editorLeafNode.RowDescriptorViewModel.Descriptor is DataGridDateTimeRowDescriptor)
                {
                    return (DataTemplate)this.GenericSettingsEditorTreeDataTemplatesDictionary["DateTimeValueCellTemplate"];
                }
            }

            // Null leaves the choice of template to WPF's default behaviour.
            return null;
        }
    }
}
