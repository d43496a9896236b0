using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for LookupTableChartViewStatusImageContentControl.xaml
    /// </summary>
    public partial class LookupTableChartViewStatusImageContentControl
    {
        /// <summary>
        /// Both alignments default to Center and are bound by name to the inner status image in
        /// XAML, so they position the image within this control.
        /// </summary>
        public static readonly DependencyProperty ImageHorizontalAlignmentProperty =
            DependencyProperty.Register("ImageHorizontalAlignment", typeof(HorizontalAlignment), typeof(LookupTableChartViewStatusImageContentControl), new PropertyMetadata(HorizontalAlignment.Center));

        /// <summary>
        /// Registered under the CLR name below, which the XAML ElementName binding relies on.
        /// </summary>
        public static readonly DependencyProperty ImageVerticalAlignmentProperty =
            DependencyProperty.Register("ImageVerticalAlignment", typeof(VerticalAlignment), typeof(LookupTableChartViewStatusImageContentControl), new PropertyMetadata(VerticalAlignment.Center));

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupTableChartViewStatusImageContentControl" /> class.
        /// </summary>
        public LookupTableChartViewStatusImageContentControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the image horizontal alignment.
        /// </summary>
        /// <value>The image horizontal alignment.</value>
        public HorizontalAlignment ImageHorizontalAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(ImageHorizontalAlignmentProperty);
            }

            set
            {
                SetValue(ImageHorizontalAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the image vertical alignment.
        /// </summary>
        /// <value>The image vertical alignment.</value>
        public VerticalAlignment ImageVerticalAlignment
        {
            get
            {
                return (VerticalAlignment)GetValue(ImageVerticalAlignmentProperty);
            }

            set
            {
                SetValue(ImageVerticalAlignmentProperty, value);
            }
        }
    }
}
