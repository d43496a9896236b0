/*
 * A numeric spinner: a text box and up and down buttons edit an int Value that is kept between
 * Minimum and Maximum. Each text change is parsed, then clamped into range or reverted to Value.
 * The buttons and the Up and Down arrow keys step Value by one. Every change to Value flows back
 * through OnValueChanged, which rewrites the text and re-evaluates both buttons. Value binds
 * two-way by default, so edits reach a bound source without setting a binding mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    public partial class IntegerUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(int.MinValue,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
            
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue));

        public double ButtonWidth
        {
            get { return (double) GetValue(ButtonWidthProperty); }
            set { SetValue(ButtonWidthProperty, value); }
        }

        public static readonly DependencyProperty ButtonWidthProperty =
            DependencyProperty.Register("ButtonWidth", typeof(double), typeof(IntegerUpDown),
                new PropertyMetadata(13.0));

        public IntegerUpDown()
        {
            InitializeComponent();
            _inputTextBox.TextChanged += InputTextBox_TextChanged;
            _inputTextBox.LostFocus += InputTextBox_LostFocus;
            _inputTextBox.GotFocus += InputTextBox_GotFocus;
            _inputTextBox.PreviewMouseLeftButtonDown += InputTextBox_PreviewMouseLeftButtonDown;
            _inputTextBox.PreviewKeyDown += InputTextBox_PreviewKeyDown;
            _upButton.Click += UpButton_Click;
            _downButton.Click += DownButton_Click;
        }
        public int Value
        {
            get { return (int) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int) GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int) GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        void InputTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text that parses to Value but is written differently is normalized when focus
            // leaves, e.g. "007" becomes "7" and "+5" becomes "5".
            if (!_inputTextBox.Text.Equals(Value.ToString()))
            {
                _inputTextBox.Text = Value.ToString();
            }
        }

        void InputTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            textBox?.SelectAll();
        }

        void InputTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the first click handled keeps it from placing the caret, which would clear
            // the selection that GotFocus makes after Focus() runs; clicks into an already focused
            // box pass through.
            if (sender is TextBox textBox && !textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                textBox.Focus();
            }
        }

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var integerUpDown = d as IntegerUpDown;
            if (integerUpDown != null)
            {
                // Writing Text raises TextChanged, which parses the same number and assigns it to
                // Value again; an equal value raises no change notification, so the cycle stops
                // there.
                integerUpDown._inputTextBox.Text = e.NewValue.ToString();
                integerUpDown.UpdateUpDownButtonsEnableStatus();
            }
        }

        void UpdateUpDownButtonsEnableStatus()
        {
            // Each button is enabled only while a step in its direction stays in range, e.g.
            // Maximum 10 with Value 10 disables up, and Value 9 enables it.
            _upButton.IsEnabled = Maximum > Value;
            _downButton.IsEnabled = Minimum < Value;
        }

        void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With Minimum 0 and Maximum 10, typing "15" sets Value to 10 and the text to "10",
            // "-3" gives 0, and "7" is taken as is.
            if (int.TryParse(_inputTextBox.Text, out var newValue))
            {
                if (newValue < Minimum)
                {
                    Value = Minimum;
                    // Rewriting Text re-enters this handler; when Minimum is at most Maximum the
                    // new text parses within range, so that pass only reassigns Value.
                    _inputTextBox.Text = Minimum.ToString();
                }
                else if (newValue > Maximum)
                {
                    Value = Maximum;
                    _inputTextBox.Text = Maximum.ToString();
                }
                else
                {
                    Value = newValue;
                }
            }
            else
            {
                // Text that does not parse, including empty text or a lone "-", is replaced at
                // once with the current Value.
                _inputTextBox.Text = Value.ToString();
            }
        }

        void UpButton_Click(object sender, RoutedEventArgs e)
        {
            IncrementValue();
        }

        void IncrementValue()
        {
            // The guard also keeps Value + 1 from overflowing: Value is below Maximum, which is at
            // most int.MaxValue.
            if (Value < Maximum)
            {
                Value = Value + 1;
            }
        }

        void DownButton_Click(object sender, RoutedEventArgs e)
        {
            DecrementValue();
        }

        void DecrementValue()
        {
            if (Value > Minimum)
            {
                Value = Value - 1;
            }
        }

        void InputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                IncrementValue();
                // Handling the key keeps the TextBox from moving its caret with the arrow as well.
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                DecrementValue();
                e.Handled = true;
            }
        }
    }
}
