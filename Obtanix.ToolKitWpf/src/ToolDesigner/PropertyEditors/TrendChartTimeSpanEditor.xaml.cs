/*
 * Code-behind that loads its XAML and declares two double dependency properties, SegmentHeight and
 * SegmentWidth, with defaults of 20.0 and 31.0. Markup can set, style or bind these through WPF's
 * property system.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TrendChartTimeSpanEditor.xaml
    /// </summary>
    public partial class TrendChartTimeSpanEditor : UserControl
    {
        public TrendChartTimeSpanEditor()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Registered on this control type with a default of 20.0, used until a value is set,
        /// styled or bound. The CLR wrapper below only forwards to GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty SegmentHeightProperty =
            DependencyProperty.Register("SegmentHeight", typeof(double), typeof(TrendChartTimeSpanEditor), new PropertyMetadata(20.0));
        public double SegmentHeight
        {
            get { return (double)GetValue(SegmentHeightProperty); }
            set { SetValue(SegmentHeightProperty, value); }
        }

        /// <summary>
        /// Follows the same pattern as SegmentHeight, with a default of 31.0.
        /// </summary>
        public static readonly DependencyProperty SegmentWidthProperty =
            DependencyProperty.Register("SegmentWidth", typeof(double), typeof(TrendChartTimeSpanEditor), new PropertyMetadata(31.0));
        public double SegmentWidth
        {
            get { return (double)GetValue(SegmentWidthProperty); }
            set { SetValue(SegmentWidthProperty, value); }
        }
    }
}
