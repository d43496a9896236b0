// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyModelValueChangeEventArgs (not served):
// names the property model whose value the grid changed.
using System;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public class PropertyModelValueChangeEventArgs : EventArgs
    {
        public PropertyModelValueChangeEventArgs(IPropertyModel propertyModel)
        {
            PropertyModel = propertyModel;
        }

        public IPropertyModel PropertyModel { get; }
    }
}
