/*
 * Evaluates a WPF property path against an object by binding it once to a private throwaway
 * dependency object and reading the resulting value back.
 */
using System.Windows;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Utility
{
    public static class PropertyPathHelpers
    {
        public static object Evaluate(PropertyPath path, object source)
        {
            var target = new DependencyTarget();

            var binding = new Binding
            {
                Path = path,
                Source = source,
                Mode = BindingMode.OneTime
            };

            // Setting a OneTime binding pushes the source value into Value straight away, so it
            // can be read on the next line.
            BindingOperations.SetBinding(target, DependencyTarget.ValueProperty, binding);

            return target.Value;
        }

        private class DependencyTarget : DependencyObject
        {
            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DependencyTarget));

            public object Value
            {
                get { return GetValue(ValueProperty); }
                set { SetValue(ValueProperty, value); }
            }
        }
    }
}
