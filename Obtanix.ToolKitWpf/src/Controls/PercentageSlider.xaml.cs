/*
 * User control wrapping a slider and a tick bar named _tickBar, exposing SliderValue, TickValue
 * and TickBrush as dependency properties for binding. Setting TickValue replaces all ticks with
 * one tick at the new value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    public partial class PercentageSlider : UserControl
    {

        public PercentageSlider()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty SliderValueProperty =
            DependencyProperty.Register("SliderValue", typeof(double), typeof(PercentageSlider));

        public double SliderValue
        {
            get { return (double)GetValue(SliderValueProperty); }
            set { SetValue(SliderValueProperty, value); }
        }

        /// <summary>
        /// Changing TickValue clears the tick bar first, so ticks added through AddTick stay only
        /// until the next change; setting the same value again raises no callback.
        /// </summary>
        public static readonly DependencyProperty TickValueProperty =
            DependencyProperty.Register("TickValue", typeof(double), typeof(PercentageSlider),
                                        new UIPropertyMetadata(OnTickValueChanged));

        public double TickValue
        {
            get { return (double)GetValue(TickValueProperty); }
            set { SetValue(TickValueProperty, value); }
        }
        //Gets called when the TickValue Property Changes
        private static void OnTickValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PercentageSlider)d).ClearTicks();
            ((PercentageSlider)d).AddTick((double)e.NewValue);
        }

        public static readonly DependencyProperty TickBrushProperty =
            DependencyProperty.Register("TickBrush", typeof(System.Windows.Media.Brush), typeof(PercentageSlider));

        public System.Windows.Media.Brush TickBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(TickBrushProperty); }
            set { SetValue(TickBrushProperty, value); }
        }

        /// <summary>
        /// Removes every tick from the tick bar, including the one placed for TickValue.
        /// </summary>
        public void ClearTicks()
        {
            _tickBar.Ticks.Clear();
        }

        public void AddTick(double value)
        {
            _tickBar.Ticks.Add(value);
        }
    }
}
