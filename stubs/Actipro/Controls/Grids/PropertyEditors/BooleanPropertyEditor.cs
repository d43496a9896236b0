// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyEditors.BooleanPropertyEditor (not
// served): the check-box editor of a bool property; 009's PlotAutoScalePropertyEditor derives from it.
namespace ActiproSoftware.Windows.Controls.Grids.PropertyEditors
{
    public class BooleanPropertyEditor : PropertyEditor
    {
    }
}
