// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyEditors.ExtendedStringPropertyEditor (not
// served): a text editor with a button that runs ButtonCommand with the property model as parameter.
// 009's dialog editors set the command and the Behavior.
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyEditors
{
    public class ExtendedStringPropertyEditor : PropertyEditor
    {
        public ExtendedStringPropertyEditorBehavior Behavior { get; set; }

        public ICommand ButtonCommand { get; set; }
    }
}
