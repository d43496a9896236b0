/*
 * Lets a Button close the window that contains it when clicked, through an attached boolean
 * property. The property's change callback subscribes or unsubscribes one shared static click
 * handler. That handler finds the parent window at click time.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Utility
{
    public static class CloseOnClickBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled", typeof(bool), typeof(CloseOnClickBehavior), new PropertyMetadata(false, OnIsEnabledPropertyChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledPropertyChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs args)
        {
            // Any target that is not a Button keeps the value but gets no behavior.
            Button button = dpo as Button;
            if (button == null)
                return;

            bool oldValue = (bool)args.OldValue, newValue = (bool)args.NewValue;
            // The handler is attached only when the value goes from false to true and removed only
            // when it goes from true to false, so setting the same value twice never adds a second
            // subscription.
            if (!oldValue && newValue)
            {
                button.Click += OnClick;
            }
            else if (oldValue && !newValue)
            {
                button.Click -= OnClick;
            }
        }

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;
            // The window is looked up on every click; if none hosts the button, the click does
            // nothing.
            Window parentWindow = Window.GetWindow(button);
            if (parentWindow == null)
                return;

            parentWindow.Close();
        }

    }
}
