/*
 * A drop-down date-and-time picker. Its public SelectedDateTime is split into private date and
 * time halves for editing, and the halves are joined again only when OK is clicked. A change to
 * SelectedDateTime or TimeFormat runs SetDateTime, which copies the value into SelectedDate and
 * SelectedTime. OK writes the combined value back, closes the drop-down and raises
 * DateTimeSelected. Cancel only closes the drop-down. Every change to IsDropDownOpen raises
 * DropDownOpenChanged and, after a dispatcher pass, flips the toggle button's hit testing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obtanix.ToolKitWpf.Tool
{
    public partial class DateTimeComboBox : UserControl
    {
        /// <summary>
        /// Defaults to false. Together with IsEditable it decides whether clicking the label opens
        /// or closes the drop-down (see _label_MouseUp).
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.Register(nameof(ReadOnly),
                                        typeof(bool),
                                        typeof(DateTimeComboBox),
                                        new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register(nameof(IsEditable),
                                        typeof(bool),
                                        typeof(DateTimeComboBox),
                                        new UIPropertyMetadata(false));

        /// <summary>
        /// A change runs SetDateTime to refresh the private halves. A change to null leaves the
        /// halves holding their previous values.
        /// </summary>
        public static readonly DependencyProperty SelectedDateTimeProperty =
            DependencyProperty.Register(nameof(SelectedDateTime),
                                        typeof(DateTime?),
                                        typeof(DateTimeComboBox),
                                        new UIPropertyMetadata(SetDateTime));

        /// <summary>
        /// Holds the date half being edited. SetDateTime writes it and OkButton_Click reads it.
        /// </summary>
        private static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register(nameof(SelectedDate),
                                        typeof(DateTime?),
                                        typeof(DateTimeComboBox),
                                        new UIPropertyMetadata(null));

        /// <summary>
        /// Holds a whole DateTime, not only a clock time. OkButton_Click takes only its hour,
        /// minute, second and millisecond.
        /// </summary>
        private static readonly DependencyProperty SelectedTimeProperty =
            DependencyProperty.Register(nameof(SelectedTime),
                                        typeof(DateTime?),
                                        typeof(DateTimeComboBox),
                                        new UIPropertyMetadata(null));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text),
                                        typeof(string),
                                        typeof(DateTimeComboBox),
                                        new UIPropertyMetadata(null));

        /// <summary>
        /// Shares the SetDateTime callback, so changing the format pushes the current
        /// SelectedDateTime into the halves again and discards unconfirmed edits.
        /// </summary>
        public static readonly DependencyProperty TimeFormatProperty =
            DependencyProperty.Register(nameof(TimeFormat),
                                        typeof(string),
                                        typeof(DateTimeComboBox),
                                        new UIPropertyMetadata(SetDateTime));

        /// <summary>
        /// Defaults to false. Every change goes through OnIsDropDownOpenChanged.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(nameof(IsDropDownOpen),
                                        typeof(bool),
                                        typeof(DateTimeComboBox),
                                        new UIPropertyMetadata(false, OnIsDropDownOpenChanged));

        public static readonly RoutedEvent DropDownOpenChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(DropDownOpenChanged),
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(DateTimeComboBox));

        public static readonly RoutedEvent DateTimeSelectedEvent =
            EventManager.RegisterRoutedEvent(nameof(DateTimeSelected),
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(DateTimeComboBox));

        public DateTimeComboBox()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public DateTime? SelectedDateTime
        {
            get { return (DateTime?)GetValue(SelectedDateTimeProperty); }
            set { SetValue(SelectedDateTimeProperty, value); }
        }

        /// <summary>
        /// Property-changed callback for both SelectedDateTime and TimeFormat. It always reads the
        /// current SelectedDateTime, not e.NewValue, so a TimeFormat change also resets the halves.
        /// </summary>
        private static void SetDateTime(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimeComboBox control = (DateTimeComboBox)d;
            if (!control.SelectedDateTime.HasValue)
            {
                return;
            }

            DateTime selectedValue = control.SelectedDateTime.Value;
            control.SelectedDate = selectedValue.Date;
            // The full value is stored, not a TimeOfDay. The date part here is ignored later
            // because OK takes the date from SelectedDate.
            control.SelectedTime = selectedValue;
        }

        private DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        private DateTime? SelectedTime
        {
            get { return (DateTime?)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string TimeFormat
        {
            get { return (string)GetValue(TimeFormatProperty); }
            set { SetValue(TimeFormatProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// Runs on both opening and closing. Each change queues one hit-test update and raises one
        /// DropDownOpenChanged.
        /// </summary>
        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DateTimeComboBox;
            var newValue = (bool)e.NewValue;

            // This allow the control to be hit-testable after the DropDown menu being closed
            if (control._toggleButton is not null)
            {
                // The update is queued rather than applied at once, so it takes effect after the
                // current input handling has finished. While the drop-down is open the toggle
                // button stops receiving hits, and it receives them again once the drop-down
                // closes.
                control.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    control._toggleButton.IsHitTestVisible = !newValue;
                }));
            }

            // The same event is raised for opening and closing. Handlers read IsDropDownOpen to
            // tell which one happened.
            var args = new RoutedEventArgs(DropDownOpenChangedEvent);
            control.RaiseEvent(args);
        }

        public event RoutedEventHandler DropDownOpenChanged
        {
            add { AddHandler(DropDownOpenChangedEvent, value); }
            remove { RemoveHandler(DropDownOpenChangedEvent, value); }
        }

        public event RoutedEventHandler DateTimeSelected
        {
            add { AddHandler(DateTimeSelectedEvent, value); }
            remove { RemoveHandler(DateTimeSelectedEvent, value); }
        }

        /// <summary>
        /// The Calendar keeps mouse capture after a click. Releasing that capture here lets the
        /// next click reach other controls, such as the OK button, instead of the calendar.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            if ((Mouse.Captured is Calendar) || (Mouse.Captured is CalendarItem))
            {
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// Joins the calendar date with the time field's clock value, e.g. date 2024-03-05 and time
        /// 14:30:15.250 give 2024-03-05 14:30:15.250. Does nothing if either half is still null.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.SelectedDate.HasValue || !this.SelectedTime.HasValue)
            {
                return;
            }

            this.SelectedDateTime = new DateTime(
                this.SelectedDate.Value.Year,
                this.SelectedDate.Value.Month,
                this.SelectedDate.Value.Day,
                this.SelectedTime.Value.Hour,
                this.SelectedTime.Value.Minute,
                this.SelectedTime.Value.Second,
                this.SelectedTime.Value.Millisecond);
            // The drop-down is closed before DateTimeSelected is raised, so handlers already see
            // IsDropDownOpen as false.
            this.IsDropDownOpen = false;

            var args = new RoutedEventArgs(DateTimeSelectedEvent);
            this.RaiseEvent(args);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedDateTime is left unchanged. Edits in the halves stay until SetDateTime runs
            // again, so reopening shows them.
            this.IsDropDownOpen = false;
        }

        private void _label_MouseUp(object sender, RoutedEventArgs e)
        {
            if (!ReadOnly && IsEditable)
            {
                // IsChecked is a bool?, so a null state stays null. True and false swap, which
                // opens or closes the drop-down.
                _toggleButton.IsChecked = !_toggleButton.IsChecked;
            }
        }
    }
}
