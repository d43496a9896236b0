/*
 * Extends a string property editor so it can report a failed edit, showing a warning box with only
 * an OK button.
 */
using System;
using System.Windows;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class DialogPropertyEditor : ExtendedStringPropertyEditor
    {
        public void ShowErrorMessage(Exception e)
        {
            MessageBox.Show(
                FormatMessage(e),
                "Error editing property value",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        private string FormatMessage(Exception e)
        {
            // Two line breaks separate the fixed notice from the exception's own message, e.g.
            // "Exception message : bad value".
            return
                "Error occured while editing property value." + Environment.NewLine +
                "Property value not commited." + Environment.NewLine + Environment.NewLine +
                "Exception message : " + e.Message;
        }
    }
}
