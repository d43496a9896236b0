// Stand-in for SciChart.Wpf.UI.Transitionz (not served): the attached opacity transition that 009's
// MainView puts on each page view (fade in over Duration ms when TransitionOn happens). The settings
// are kept on the element; no animation is run.
using System.Windows;

namespace SciChart.Wpf.UI.Transitionz
{
    public enum TransitionOn
    {
        Visibility
    }

    public class OpacityParams
    {
        public double From { get; set; }

        public double To { get; set; }

        public double Duration { get; set; }

        public TransitionOn TransitionOn { get; set; }
    }

    public static class Transitionz
    {
        private static readonly DependencyProperty OpacityProperty =
            DependencyProperty.RegisterAttached("Opacity", typeof(OpacityParams), typeof(Transitionz), new PropertyMetadata(null));

        public static void SetOpacity(DependencyObject element, OpacityParams value)
        {
            element.SetValue(OpacityProperty, value);
        }
    }
}
