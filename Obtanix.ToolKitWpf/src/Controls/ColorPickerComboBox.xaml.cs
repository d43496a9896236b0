/*
 * A user control that hosts a pop-up colour picker behind a toggle button and reports the outcome
 * through its ColorSelected, ColorSelectionCanceled and DropDownOpened events. IsDropDownOpen
 * drives the flow. Opening it sets _closedByLostFocus. Closing through OnColorSelected or
 * OnColorSelectionCanceled clears that flag first. Any other close counts as a cancel. The popup
 * is placed below the control with its right edge aligned to the control's right edge, and binding
 * validation errors are given a fixed explanatory prefix.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for ColorPickerComboBox.xaml
    /// </summary>
    public partial class ColorPickerComboBox : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPickerComboBox));

        public static DependencyProperty CurrentColorProperty =
            DependencyProperty.Register("CurrentColor", typeof(Color), typeof(ColorPickerComboBox));

        public static DependencyProperty SystemColorProperty =
            DependencyProperty.Register("SystemColor", typeof(SerializableColor), typeof(ColorPickerComboBox));

        private event EventHandler<ValidationErrorEventArgs> _validationErrorEventHandler;

        public ColorPickerComboBox()
        {
            InitializeComponent();
            // The popup gets its position from PlacePopup rather than from a fixed offset.
            _popup.CustomPopupPlacementCallback = PlacePopup;
            _validationErrorEventHandler += OnValidationError;
            // Handles Validation.Error events from this control and its children, so the message
            // can be rewritten before it is shown.
            Validation.AddErrorHandler(this, _validationErrorEventHandler);
        }

        private void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                // Only new errors get the prefix, so removed errors are not rewritten. For
                // example, an original message "Bad format" becomes "Supplied string is not valid
                // color value." followed by a line break and then "Bad format".
                e.Error.ErrorContent = "Supplied string is not valid color value." + Environment.NewLine +
                                       e.Error.ErrorContent;
            }
        }

        public Color SelectedColor
        {
            get { return (Color) GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public Color CurrentColor
        {
            get { return (Color) GetValue(CurrentColorProperty); }
            set { SetValue(CurrentColorProperty, value); }
        }

        public SerializableColor SystemColor
        {
            get { return (SerializableColor)GetValue(SystemColorProperty); }
            set { SetValue(SystemColorProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool) GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ColorPickerComboBox),
                new UIPropertyMetadata(false, OnIsDropDownOpenChanged));

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var colorComboBox = d as ColorPickerComboBox;
            bool isOpened = (bool) e.NewValue;
            if (isOpened)
            {
                // Re-arms the flag on every open, so a close by any route other than the explicit
                // select or cancel paths is reported as a cancellation.
                colorComboBox._closedByLostFocus = true;
                colorComboBox.DropDownOpened?.Invoke();
            }
            else
            {
                // The explicit select and cancel paths clear the flag before closing, so their own
                // close does not raise a second cancel here.
                if (colorComboBox._closedByLostFocus)
                    colorComboBox.ColorSelectionCanceled?.Invoke();
            }

            if (colorComboBox._toggleButton != null)
            {
                // While the popup is open the toggle button stops taking clicks, and it takes them
                // again after a close. The change is queued on the dispatcher, so it applies after
                // the current property change has finished.
                colorComboBox.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() => { colorComboBox._toggleButton.IsHitTestVisible = !isOpened; }));
            }
        }

        public event Action<Color, bool> ColorSelected;
        public event Action ColorSelectionCanceled;
        public event Action DropDownOpened;
        private bool _closedByLostFocus = true;

        private void OnColorSelected(Color color)
        {
            _closedByLostFocus = false;
            IsDropDownOpen = false;
            // The second argument reports whether the themed picker has a system colour selected
            // rather than a plain colour.
            ColorSelected?.Invoke(color, themedColorPicker.IsSystemColorSelected);
        }

        private void OnColorSelectionCanceled()
        {
            _closedByLostFocus = false;
            // The flag is already cleared, so closing here does not raise ColorSelectionCanceled.
            // The single raise is the explicit one on the next line.
            IsDropDownOpen = false;
            ColorSelectionCanceled?.Invoke();
        }

        public CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            var placement = new[]
            {
                new CustomPopupPlacement
                {
                    // With a 100×20 target and a 250-wide popup the point is (-150, 20). The popup
                    // then sits just under the control, shifted left so that both right edges line
                    // up.
                    Point = new Point(targetSize.Width - popupSize.Width, targetSize.Height),
                    PrimaryAxis = PopupPrimaryAxis.Horizontal
                }
            };

            return placement;
        }
    }
}
