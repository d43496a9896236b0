/*
 * Provides a spin control for a DateTime: a text box shows Value formatted with Format, and the up
 * and down buttons or the Up and Down keys step whichever date or time field the caret was last
 * placed in. Clicks and the Left and Right keys map the caret position onto a segment of the
 * Format string to set _selectedDateTimePart. UpdateDateTime then uses that field to pick the
 * DateTime Add method, writes the new Value and re-renders the text. Typed text is committed by
 * Return or by losing focus through DateTime.TryParse, and an entry that cannot be parsed is
 * replaced by the current Value. A Format change re-renders the text and resets the stepped field
 * to Day or Hour according to DisplayMode.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    public partial class DateTimeUpDown : UserControl
    {
        /// <summary>
        /// Starts at DateTime.MinValue and binds two-way by default, so a binding receives every
        /// stepped or parsed value; each change rewrites the text through OnValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime),
            typeof(DateTimeUpDown), new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// No default is given, so until it is set Format is null and DateTime.ToString(null)
        /// renders the general format; UpdateSelectedDateTimePart splits this string, so it must be
        /// set before the caret mapping runs.
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string),
            typeof(DateTimeUpDown), new FrameworkPropertyMetadata(OnFormatChanged));

        public static readonly DependencyProperty ButtonWidthProperty = DependencyProperty.Register("ButtonWidth",
            typeof(double), typeof(DateTimeUpDown), new PropertyMetadata(13.0));

        /// <summary>
        /// Read in this class only by UpdateDefaultDateTimePart, so a new DisplayMode affects the
        /// stepped field at the next Format change or explicit call.
        /// </summary>
        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register("DisplayMode",
            typeof(DisplayModeType), typeof(DateTimeUpDown), new PropertyMetadata(DisplayModeType.Full));

        internal enum DateTimePart { Year, Month, Day, Hour, Minute, Second, Milisecond, AmPmDesignator }
        /// <summary>
        /// The field that the up and down actions change; it stays Day until a caret mapping or a
        /// Format change replaces it.
        /// </summary>
        private DateTimePart _selectedDateTimePart = DateTimePart.Day;

        public DateTimeUpDown()
        {
            InitializeComponent();

            _inputTextBox.LostFocus += OnTextBoxLostFocus;
            _inputTextBox.PreviewMouseLeftButtonUp += InputTextBox_PreviewMouseLeftButtonUp;
            _inputTextBox.PreviewKeyDown += InputTextBox_PreviewKeyDown;
            _upButton.Click += UpButton_Click;
            _downButton.Click += DownButton_Click;
        }

        /// <summary>
        /// Maps one Format segment to a field by the first matching letter, checked in this order
        /// with case-sensitive Contains: "MM" is Month while "mm" falls through to Minute, "HH" and
        /// "hh" are Hour, and a segment with no recognised letter yields Day.
        /// </summary>
        private DateTimePart GetDateTimePart(string formatPart)
        {
            if (formatPart.Contains("y"))
            {
                return DateTimePart.Year;
            }

            if (formatPart.Contains("M"))
            {
                return DateTimePart.Month;
            }

            if (formatPart.Contains("d"))
            {
                return DateTimePart.Day;
            }

            if (formatPart.Contains("H") || formatPart.Contains("h"))
            {
                return DateTimePart.Hour;
            }

            if (formatPart.Contains("m"))
            {
                return DateTimePart.Minute;
            }

            if (formatPart.Contains("s"))
            {
                return DateTimePart.Second;
            }

            if (formatPart.Contains("f"))
            {
                return DateTimePart.Milisecond;
            }

            if (formatPart.Contains("t"))
            {
                return DateTimePart.AmPmDesignator;
            }

            return DateTimePart.Day;
        }

        private void InputTextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateSelectedDateTimePart();
        }

        /// <summary>
        /// Finds the Format segment under the caret by summing segment lengths plus one per
        /// separator. For Format "dd/MM/yyyy", caret 2 gives 2 &lt;= 2, which is Day; caret 3
        /// passes "dd" (2, then 3 with the separator) and stops at "MM" (5), which is Month.
        /// Positions are counted in the format string, not in the rendered text, and a caret past
        /// the last segment leaves the field unchanged.
        /// </summary>
        private void UpdateSelectedDateTimePart()
        {
            if (string.IsNullOrEmpty(_inputTextBox.Text))
            {
                return;
            }

            int currentSelectionPosition = _inputTextBox.SelectionStart;
            string[] formatParts = Format.Split('-', ' ', ':', '/', '.', ',');
            int accumulatedLength = 0;

            for (int i = 0; i < formatParts.Length; i++)
            {
                accumulatedLength += formatParts[i].Length;

                if (currentSelectionPosition <= accumulatedLength)
                {
                    var part = formatParts[i];
                    int oldSelectionStart = _inputTextBox.SelectionStart;
                    int oldSelectionLength = _inputTextBox.SelectionLength;
                    _selectedDateTimePart = GetDateTimePart(part);
                    _inputTextBox.SelectionStart = oldSelectionStart;
                    _inputTextBox.SelectionLength = oldSelectionLength;
                    break;
                }

                accumulatedLength++; // separator
            }
        }

        public enum DisplayModeType
        {
            Full,
            TimeOnly
        }

        public DisplayModeType DisplayMode
        {
            get { return (DisplayModeType)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        public double ButtonWidth
        {
            get { return (double)GetValue(ButtonWidthProperty); }
            set { SetValue(ButtonWidthProperty, value); }
        }

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DateTimeUpDown dateTimeUpDown)
            {
                if (e.NewValue is DateTime newValue)
                {
                    // Fires only when Value actually changes, and renders it with whatever Format
                    // is current.
                    dateTimeUpDown._inputTextBox.Text = newValue.ToString(dateTimeUpDown.Format);
                }
            }
        }

        /// <summary>
        /// Re-renders the existing Value in the new pattern, then resets the stepped field to the
        /// DisplayMode default, discarding any field chosen by the caret.
        /// </summary>
        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DateTimeUpDown dateTimeUpDown)
            {
                dateTimeUpDown.UpdateTextBox();
                dateTimeUpDown.UpdateDefaultDateTimePart();
            }
        }

        /// <summary>
        /// Public, so callers can reset the field without changing Format; Full picks Day and
        /// TimeOnly picks Hour.
        /// </summary>
        public void UpdateDefaultDateTimePart()
        {
            switch (DisplayMode)
            {
                case DisplayModeType.Full:
                    _selectedDateTimePart = DateTimePart.Day;
                    break;
                case DisplayModeType.TimeOnly:
                    _selectedDateTimePart = DateTimePart.Hour;
                    break;
            }
        }

        private void UpdateTextBox()
        {
            _inputTextBox.Text = Value.ToString(Format);
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            IncrementValue();
        }

        /// <summary>
        /// Saves the selection first because writing Value replaces the text box text; the
        /// selection is put back afterwards so the highlighted field stays highlighted after each
        /// step.
        /// </summary>
        private void IncrementValue()
        {
            int oldSelectionStart = _inputTextBox.SelectionStart;
            int oldSelectionLength = _inputTextBox.SelectionLength;
            try
            {
                // Stepping past the DateTime range makes the Add call throw
                // ArgumentOutOfRangeException, which leaves Value unchanged.
                UpdateDateTime(1);
            }
            catch (ArgumentOutOfRangeException)
            {
                // The value is already at the end of the DateTime range.
            }
            try
            {
                _inputTextBox.SelectionStart = oldSelectionStart;
                _inputTextBox.SelectionLength = oldSelectionLength;
            }
            catch
            {
                // This will occur if the user has just eidted the field to create an invalid state.
                // Specifically the user could have just deleted one of the pieces.
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            DecrementValue();
        }

        /// <summary>
        /// Mirrors IncrementValue with a step of -1; from the default DateTime.MinValue, any
        /// decrement lands in the catch and Value stays where it is.
        /// </summary>
        private void DecrementValue()
        {
            int oldSelectionStart = _inputTextBox.SelectionStart;
            int oldSelectionLength = _inputTextBox.SelectionLength;
            try
            {
                UpdateDateTime(-1);
            }
            catch (ArgumentOutOfRangeException)
            {
                // The value is already at the end of the DateTime range.
            }
            try
            {
                _inputTextBox.SelectionStart = oldSelectionStart;
                _inputTextBox.SelectionLength = oldSelectionLength;
            }
            catch
            {
                // This will occur if the user has just eidted the field to create an invalid state.
                // Specifically the user could have just deleted one of the pieces.
            }
        }

        /// <summary>
        /// Moves the selected field by step through the DateTime Add methods, which carry into
        /// larger fields: 23:59 plus one minute is 00:00 on the next day, and AddMonths clamps the
        /// day, so 31 January plus one month gives the last day of February.
        /// </summary>
        private void UpdateDateTime(int step)
        {
            switch (_selectedDateTimePart)
            {
                case DateTimePart.Year:
                    Value = Value.AddYears(step);
                    break;
                case DateTimePart.Month:
                    Value = Value.AddMonths(step);
                    break;
                case DateTimePart.Day:
                    Value = Value.AddDays(step);
                    break;
                case DateTimePart.Hour:
                    Value = Value.AddHours(step);
                    break;
                case DateTimePart.Minute:
                    Value = Value.AddMinutes(step);
                    break;
                case DateTimePart.Second:
                    Value = Value.AddSeconds(step);
                    break;
                case DateTimePart.Milisecond:
                    Value = Value.AddMilliseconds(step);
                    break;
                case DateTimePart.AmPmDesignator:
                    if (step != 0)
                    {
                        // Switches between the two halves of the day whatever the sign of step:
                        // 09:30 becomes 21:30 and 15:00 becomes 03:00, and the date is not
                        // touched.
                        Value = Value.AddHours(Value.Hour < 12 ? 12 : -12);
                    }
                    break;
            }

            // Re-renders even when Value did not change, a case in which the property callback
            // does not fire.
            UpdateTextBox();
        }

        private void OnTextBoxLostFocus(object sender, EventArgs e)
        {
            UpdateValue();
        }

        private void InputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UpdateValue();
            }
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                // The caret has not moved yet, so the field is read after the key is processed.
                Dispatcher.BeginInvoke(new Action(UpdateSelectedDateTimePart));
            }
            else if (e.Key == Key.Up)
            {
                IncrementValue();
                // Marked handled so the TextBox does not also act on Up or Down.
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                DecrementValue();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Commits typed text using DateTime.TryParse with the current culture rather than Format,
        /// so any text that culture can parse is accepted; text it cannot parse, such as "abc", is
        /// overwritten with the current Value.
        /// </summary>
        private void UpdateValue()
        {
            if (DateTime.TryParse(_inputTextBox.Text, out var result))
            {
                Value = result;
            }
            else
            {
                UpdateTextBox();
            }
        }
    }
}
