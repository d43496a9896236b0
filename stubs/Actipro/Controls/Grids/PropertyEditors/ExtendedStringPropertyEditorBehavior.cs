// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyEditors.ExtendedStringPropertyEditorBehavior
// (not served): how the text part of an ExtendedStringPropertyEditor may be edited; the values 009 uses.
namespace ActiproSoftware.Windows.Controls.Grids.PropertyEditors
{
    public enum ExtendedStringPropertyEditorBehavior
    {
        KeyboardInput,
        CustomDialog,
        DropDownEditDisabled,
        ReadOnly,
        ReadOnlyTextBoxWithSeparateButton
    }
}
