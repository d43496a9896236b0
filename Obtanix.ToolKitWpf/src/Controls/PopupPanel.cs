/*
 * Content control that opens and closes by changing its own height between 0 and its content's
 * ActualHeight when IsShowing changes. With Animate true, the default, the change runs as a 0.25
 * second height animation, and the panel becomes hidden only once the closing animation completes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// This control is intended for use in shortcut menus
    /// </summary>
    public class PopupPanel : ContentControl
    {
        public static readonly DependencyProperty AnimateProperty =
            DependencyProperty.Register("Animate", typeof(bool), typeof(PopupPanel), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsShowingProperty =
            DependencyProperty.Register("IsShowing", typeof(bool), typeof(PopupPanel),
                                        new UIPropertyMetadata(false, OnShowingChanged));

        public PopupPanel()
        {
            // Starts hidden and flat, matching IsShowing's default of false.
            Visibility = Visibility.Hidden;
            Height = 0;
        }

        public bool Animate
        {
            get { return (bool)GetValue(AnimateProperty); }
            set { SetValue(AnimateProperty, value); }
        }

        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }

        private static void OnShowingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (PopupPanel)d;

            if ((bool)e.NewValue)
            {
                p.Show();
            }
            else
            {
                p.Hide();
            }
        }

        private void Show()
        {
            // Content must be a FrameworkElement whose ActualHeight is the target height; the
            // panel is made visible right away so the growth is seen.
            if (Animate)
            {
                Height = 0;
                var da = new DoubleAnimation(0, ((FrameworkElement)Content).ActualHeight, new Duration(System.TimeSpan.FromSeconds(0.25)));
                this.BeginAnimation(HeightProperty, da);
            }
            else
            {
                Height = ((FrameworkElement)Content).ActualHeight;
            }

            Visibility = Visibility.Visible;
        }

        private void Hide()
        {
            if (Animate)
            {
                // Visibility stays Visible while the height shrinks; the Completed handler hides
                // the panel once it reaches 0.
                var da = new DoubleAnimation(((FrameworkElement)Content).ActualHeight, 0, new Duration(System.TimeSpan.FromSeconds(0.25)));
                da.Completed += HeigthAnimation_Completed;
                this.BeginAnimation(HeightProperty, da);
            }
            else
            {
                // Without animation the panel is hidden and flattened at once.
                Visibility = Visibility.Hidden;
                Height = 0;
            }
        }

        private void HeigthAnimation_Completed(object sender, System.EventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}
