using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    ///--------------------------------------------------------------------------
    /// <summary>Defines the <see cref="SelectAllHandler" /></summary>
    ///--------------------------------------------------------------------------
    public sealed class SelectAllHandler : FrameworkElement
    {
        /// <summary>Defines the IsAllTextSelectedProperty</summary>
        public static readonly DependencyProperty IsAllTextSelectedProperty =
        DependencyProperty.RegisterAttached("IsAllTextSelected", typeof(bool), typeof(SelectAllHandler), new PropertyMetadata(IsAllTextSelectedChanged));

        /// <summary>The GetIsAllTextSelected.</summary>
        /// <param name="textBox">The textBox<see cref="TextBox"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public static bool GetIsAllTextSelected(TextBox textBox) => (bool)textBox.GetValue(IsAllTextSelectedProperty);

        /// <summary>The SetIsAllTextSelected.</summary>
        /// <param name="textBox">The textBox<see cref="TextBox"/></param>
        /// <param name="value">The value<see cref="bool"/></param>
        public static void SetIsAllTextSelected(TextBox textBox, bool value) => textBox.SetValue(IsAllTextSelectedProperty, value);

        /// <summary>The IsAllTextSelectedChanged.</summary>
        /// <param name="sender">The sender<see cref="DependencyObject"/></param>
        /// <param name="e">The e<see cref="DependencyPropertyChangedEventArgs"/></param>
        private static void IsAllTextSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if ((bool)e.NewValue)
            {
                // Focuses and selects all, then resets the property to false so setting it to true
                // again fires the change once more.
                tb.Focus();
                tb.SelectAll();
                SetIsAllTextSelected(tb, false);
            }
        }
    }
}
