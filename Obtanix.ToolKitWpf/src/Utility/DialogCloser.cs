using System.Windows;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// This class implements attached dependency properties that allow you to bind a window control (dialog window) value to a view model rather than code behind.
    /// This can be used at the XAML level.
    /// </summary>
    public static class DialogCloser
    {
        /// <summary>
        /// Defines a DialogResult that may be set as the result of the view window based binding rather than code behind window closing or in addition to it.
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached(
            "DialogResult", typeof(bool?), typeof(DialogCloser), new PropertyMetadata(DialogResultChanged));

        /// <summary>
        /// This function is called when the value of DialogResult changes; it acts only on a non-null value
        /// </summary>
        /// <param name="d">DependencyObject (window in this case)</param>
        /// <param name="e">Event arguments</param>
        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null is ignored, so resetting the bound value does nothing. Setting DialogResult on
            // a window shown as a dialog closes that window.
            if (d is Window && e.NewValue != null)
            {
                var window = d as Window;
                window.DialogResult = e.NewValue as bool?;
                if (e.NewValue != null)
                {
                    // Clearing the data context detaches the closed window's bindings from the
                    // view model.
                    window.DataContext = null;
                }
            }
        }

        /// <summary>
        /// This function may be used in lieu of codebehind setting the value of DialogResult.
        /// </summary>
        /// <param name="target">UI dependency object control component  (ToolWindow)</param>
        /// <param name="value">bool? nullable bool value</param>
        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
