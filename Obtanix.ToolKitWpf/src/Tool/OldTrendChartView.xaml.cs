using System;
using Obtanix.ToolKit.Tool;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for OldTrendChartView.xaml
    /// </summary>
    public partial class OldTrendChartView : UserControl, IDisposable
    {
        /// <summary>
        /// Identifies the <see cref="OldTrendChartView.OldChartBorderThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OldChartBorderThicknessProperty =
            DependencyProperty.Register("OldChartBorderThickness",
                                        typeof(Thickness),
                                        typeof(OldTrendChartView),
                                        new PropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Identifies the <see cref="OldTrendChartView.OldChartBorderBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OldChartBorderBrushProperty =
            DependencyProperty.Register("OldChartBorderBrush",
                                        typeof(Brush),
                                        typeof(OldTrendChartView),
                                        new PropertyMetadata(new SolidColorBrush()));

        /// <summary>
        /// Initializes a new instance of the <see cref="OldTrendChartView"/> class.
        /// </summary>
        public OldTrendChartView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets go of the chart's view model events.
        /// </summary>
        public void Dispose()
        {
            _chartView.Dispose();
        }

        /// <summary>
        /// Gets or sets the old chart border thickness.
        /// </summary>
        /// <value>
        /// The OldChart border thickness.
        /// </value>
        public Thickness OldChartBorderThickness
        {
            // Default is a zero thickness, so no border is drawn until one is set.
            get { return (Thickness)GetValue(OldChartBorderThicknessProperty); }
            set { SetValue(OldChartBorderThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets the old chart border brush.
        /// </summary>
        /// <value>
        /// The OldChart border brush.
        /// </value>
        public Brush OldChartBorderBrush
        {
            // The default is a SolidColorBrush with no color given, so it is transparent until a
            // brush is set.
            get { return (Brush)GetValue(OldChartBorderBrushProperty); }
            set { SetValue(OldChartBorderBrushProperty, value); }
        }
    }
}
