/*
 * A horizontal row of three text blocks showing the row's own Identifier, Value and Units
 * dependency properties, so setting or binding those properties updates the text. The constructor
 * builds the three children once, and NewTextBlock binds each one by the property's registered
 * name, with the row itself as the binding source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// One delay of a logic manager as its view shows it: the delay's name, its value and units.
    /// </summary>
    public class DelayParameterRow : StackPanel
    {
        /// <summary>
        /// Each property is registered without metadata, so its default is null and its block shows
        /// no text until a value is set.
        /// </summary>
        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(nameof(Identifier), typeof(string), typeof(DelayParameterRow));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(string), typeof(DelayParameterRow));
        public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register(nameof(Units), typeof(string), typeof(DelayParameterRow));

        public DelayParameterRow()
        {
            Orientation = Orientation.Horizontal;
            // Children go in reading order (identifier, value, units); the first two get a right
            // margin of 4 to space them from the next, and the last gets none.
            Children.Add(NewTextBlock(IdentifierProperty, new Thickness(0, 0, 4, 0)));
            Children.Add(NewTextBlock(ValueProperty, new Thickness(0, 0, 4, 0)));
            Children.Add(NewTextBlock(UnitsProperty, new Thickness(0)));
        }

        public string Identifier
        {
            get { return (string)GetValue(IdentifierProperty); }
            set { SetValue(IdentifierProperty, value); }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Units
        {
            get { return (string)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }

        private TextBlock NewTextBlock(DependencyProperty property, Thickness margin)
        {
            var textBlock = new TextBlock { Margin = margin, VerticalAlignment = VerticalAlignment.Center };
            // The path is the property's registered name, which equals the CLR wrapper's name
            // because Register used nameof; Source = this binds to the row rather than to its
            // DataContext.
            textBlock.SetBinding(TextBlock.TextProperty, new Binding(property.Name) { Source = this });
            return textBlock;
        }
    }
}
