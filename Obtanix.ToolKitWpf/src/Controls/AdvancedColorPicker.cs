/*
 * Builds its four 0 to 255 sliders and a preview rectangle in code, and keeps them in step with
 * the SelectedColor dependency property in both directions. Moving a slider composes a new colour
 * from all four slider values and writes it to SelectedColor. The property's change callback then
 * moves the sliders, repaints the preview and raises the routed event with the old and new colour.
 * The _updatingSliders flag stops the sliders' own change events, fired while the callback moves
 * them, from writing a half-updated colour back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Picks any colour by its alpha, red, green and blue components (a slider each) and shows it;
    /// the colour picked is SelectedColor, and each change raises SelectedColorChanged.
    /// </summary>
    public class AdvancedColorPicker : UserControl
    {
        /// <summary>
        /// The default is black, and the binding is two-way by default, so a binding writes the
        /// picked colour back to its source. The callback runs only when the value actually
        /// changes.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(AdvancedColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedColorPropertyChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(AdvancedColorPicker));

        private readonly Slider _alphaSlider;
        private readonly Slider _redSlider;
        private readonly Slider _greenSlider;
        private readonly Slider _blueSlider;
        private readonly Rectangle _preview;
        /// <summary>
        /// True only inside ShowColor, while the sliders are moved from code; SliderValueChanged
        /// ignores every change made then.
        /// </summary>
        private bool _updatingSliders;

        public AdvancedColorPicker()
        {
            _alphaSlider = CreateSlider();
            _redSlider = CreateSlider();
            _greenSlider = CreateSlider();
            _blueSlider = CreateSlider();
            _preview = new Rectangle { Height = 40, Margin = new Thickness(0, 6, 0, 0), Stroke = Brushes.Gray };

            var panel = new StackPanel { MinWidth = 260 };
            AddRow(panel, "Alpha", _alphaSlider);
            AddRow(panel, "Red", _redSlider);
            AddRow(panel, "Green", _greenSlider);
            AddRow(panel, "Blue", _blueSlider);
            panel.Children.Add(_preview);
            Content = panel;
            // The change callback does not run for the default value, so the sliders and preview
            // are set here; without this the alpha slider would start at 0 and the preview would
            // have no fill.
            ShowColor(SelectedColor);
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private static void SelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (AdvancedColorPicker)d;
            picker.ShowColor((Color)e.NewValue);
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }

        private Slider CreateSlider()
        {
            // Snapping to a tick frequency of 1 keeps each value a whole number from 0 to 255, so
            // the byte casts in SliderValueChanged lose nothing.
            var slider = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1, Width = 200 };
            slider.ValueChanged += SliderValueChanged;
            return slider;
        }

        private static void AddRow(Panel panel, string label, Slider slider)
        {
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
            var text = new TextBlock { Text = label, Width = 50, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(text, Dock.Left);
            row.Children.Add(text);
            row.Children.Add(slider);
            panel.Children.Add(row);
        }

        private void ShowColor(Color color)
        {
            // Each assignment below raises ValueChanged. Without the flag, setting alpha first
            // would compose a colour from the new alpha and the old red, green and blue, write it
            // to SelectedColor and re-enter this method.
            _updatingSliders = true;
            _alphaSlider.Value = color.A;
            _redSlider.Value = color.R;
            _greenSlider.Value = color.G;
            _blueSlider.Value = color.B;
            _updatingSliders = false;
            _preview.Fill = new SolidColorBrush(color);
        }

        private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_updatingSliders)
            {
                return;
            }

            // Example: sliders at 255, 255, 128 and 0 give the colour with A=255, R=255, G=128,
            // B=0. Setting it runs the change callback, which puts the sliders at the values they
            // already hold and raises SelectedColorChanged.
            SelectedColor = Color.FromArgb((byte)_alphaSlider.Value, (byte)_redSlider.Value, (byte)_greenSlider.Value, (byte)_blueSlider.Value);
        }
    }
}
