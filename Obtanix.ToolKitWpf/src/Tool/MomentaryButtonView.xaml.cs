/*
 * Turns presses and releases of a button into start and stop calls on MomentaryButtonViewModel, so
 * the action lasts as long as the button is held. The Space key and the left mouse button both
 * start on the down event and stop on the up event. Preview (tunneling) events are used, so these
 * handlers run before the button's own bubbling handlers. The view also exposes a ButtonStyle
 * dependency property, and on Dispose it disposes an AnimationViewer found inside the button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKitWpf.Utility;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    public partial class MomentaryButtonView : IDisposable
    {
        /// <summary>
        /// The metadata carries no default, so ButtonStyle is null until it is set.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(MomentaryButtonView), new PropertyMetadata());

        public MomentaryButtonView()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
            AnimationViewer animationViewer = _functionButton.FindVisualChild<AnimationViewer>();
            // When no AnimationViewer is found, nothing is disposed.
            animationViewer?.Dispose();
        }

        public Style ButtonStyle
        {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        /// <summary>
        /// The handlers below dereference this without a null check, so a DataContext of this type
        /// is a precondition for every press.
        /// </summary>
        private MomentaryButtonViewModel ViewModel => DataContext as MomentaryButtonViewModel;

        private void _functionButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While Space is held, each keyboard auto-repeat KeyDown calls StartPressAction again
            // before the single KeyUp calls StopPressAction.
            if (e.Key == Key.Space)
            {
                ViewModel.StartPressAction();
            }
        }

        private void _functionButton_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                ViewModel.StopPressAction();
            }
        }

        private void _functionButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The event is not marked handled, so the button still receives the press and its
            // normal click behaviour.
            ViewModel.StartPressAction();
        }

        private void _functionButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.StopPressAction();
        }
    }
}
