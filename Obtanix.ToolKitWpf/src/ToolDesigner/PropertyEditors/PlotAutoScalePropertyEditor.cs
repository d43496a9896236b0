/*
 * A boolean property editor whose true value makes its sibling properties read-only. The grid's
 * read-only query is used as the hook: each time it runs, the editor sets every other child of the
 * parent model to read-only or editable from this value, refreshes them, and reports itself as
 * editable.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class PlotAutoScalePropertyEditor : BooleanPropertyEditor
    {
        public void UpdateDependentProperties(IPropertyModel propertyModel)
        {
            if (propertyModel.Parent != null && propertyModel.Parent is PropertyModelBase)
            {
                // The foreach casts each sibling to CachedPropertyModelBase, so siblings are
                // expected to be of that type.
                foreach (CachedPropertyModelBase propertyModel1 in propertyModel.Parent.Children)
                {
                    if (propertyModel1.Name != propertyModel.Name)
                    {
                        // A null value counts as false and leaves the siblings editable.
                        if (propertyModel.Value != null && (bool)propertyModel.Value)
                        {
                            propertyModel1.IsValueReadOnly = true;
                        }
                        else
                        {
                            propertyModel1.IsValueReadOnly = false;
                        }
                        propertyModel1.Refresh(default(PropertyRefreshReason));
                    }
                }
            }
        }

        #region Overridden Methods
        protected override bool? GetIsReadOnly(IPropertyModel propertyModel)
        {
            UpdateDependentProperties(propertyModel);
            // The auto-scale property itself always stays editable so it can be switched back.
            return false;
        }
        #endregion
    }
}
