/*
 * Normalizes a property model's target to an array of the objects being edited. A collection
 * target is copied out item by item, so three selected objects give a three-element array. Any
 * other target, including null, gives a one-element array holding that target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public static class PropertyModelService
    {
        public static object[] GetMergedPropertyTargets(IPropertyModel propertyModel)
        {
            var items = propertyModel.Target as ICollection;
            var propertyItems = new object[items == null ? 1 : items.Count];

            if (items != null)
            {
                items.CopyTo(propertyItems, 0);
            }
            else
            {
                propertyItems[0] = propertyModel.Target;
            }

            return propertyItems;
        }
    }
}
