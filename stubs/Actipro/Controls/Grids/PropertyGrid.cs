// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyGrid (not served): an ItemsControl whose
// items are the property models; 009's ActiproPropertyGrid derives from it and reacts to value changes
// in OnPropertyValueChanged. Nothing is drawn and no models are built from objects.
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public class PropertyGrid : ItemsControl
    {
        protected virtual void OnPropertyValueChanged(PropertyModelValueChangeEventArgs e)
        {
        }
    }
}
