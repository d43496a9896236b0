/*
 * Turns a property model into the list of tool graph nodes it edits. The model's targets are
 * flattened with PropertyModelService, and any target that is not a Node is dropped. A null model
 * gives an empty list, and ConvertBack hands its value back unchanged.
 */
using System;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using System.Collections.Generic;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class PropertyModelToSelectedNodesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast throws if a non-null value is not an IPropertyModel.
            IPropertyModel propertyModel = (IPropertyModel)value;

            List<Node> selectedNodes = new List<Node>();
            if(propertyModel != null)
            {
                object[] items = PropertyModelService.GetMergedPropertyTargets(propertyModel);
                foreach(var item in items)
                {
                    Node node = item as Node;
                    if(node != null)
                    {
                        selectedNodes.Add(node);
                    }
                }
            }

            // Always a new list, so bindings receive an empty list and not null when nothing
            // matches.
            return selectedNodes;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
