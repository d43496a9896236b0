/*
 * A color dialog that keeps the last confirmed color apart from the picker's live color.
 * SetStartingColor sets the confirmed color, the CurrentColor property and the picker, and
 * disables OK, so call it before showing the dialog. Each picker change that differs from the
 * confirmed color copies the picker color into CurrentColor and enables OK. Clicking OK stores the
 * picker color as SelectedColor, sets DialogResult to true and hides the window, and closing the
 * window disables OK.
 */
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class AdvancedColorPickerDialog
    {
        private Color m_color;

        public AdvancedColorPickerDialog()
        {
            InitializeComponent();
        }

        public Color SelectedColor
        {
            get
            {
                return m_color;
            }
        }

        public void SetStartingColor(Color startingColor)
        {
            CurrentColor = startingColor;
            m_color = startingColor;
            cPicker.SelectedColor = startingColor;
            OKButton.IsEnabled = false;
        }

        public Color CurrentColor
        {
            get { return (Color)GetValue(CurrentColorProperty); }
            set { SetValue(CurrentColorProperty, value); }
        }

        public static DependencyProperty CurrentColorProperty =
          DependencyProperty.Register("CurrentColor", typeof(Color),typeof(AdvancedColorPickerDialog),
              new PropertyMetadata(new Color()));

        private void okButtonClicked(object sender, RoutedEventArgs e)
        {
            OKButton.IsEnabled = false;
            m_color = cPicker.SelectedColor;
            DialogResult = true;
            Hide();
        }

        private void onSelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            // The picker color is compared with the confirmed color, not the previous one, so
            // moving back to the confirmed color leaves OK and CurrentColor as they were.
            if (e.NewValue != m_color)
            {
                CurrentColor = cPicker.SelectedColor;
                OKButton.IsEnabled = true;
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            OKButton.IsEnabled = false;
            base.OnClosing(e);
        }
    }
}
