// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor (not served): the
// base of the value editors that 009 names in EditorAttribute and derives from. An editor may make a
// property read-only by overriding GetIsReadOnly (null leaves the model's own state); ValueTemplate is
// the template the grid shows the value in.
using System.Windows;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyEditors
{
    public class PropertyEditor
    {
        public DataTemplate ValueTemplate { get; set; }

        protected virtual bool? GetIsReadOnly(IPropertyModel propertyModel)
        {
            return null;
        }

        internal bool? IsReadOnlyFor(IPropertyModel propertyModel)
        {
            return GetIsReadOnly(propertyModel);
        }
    }
}
