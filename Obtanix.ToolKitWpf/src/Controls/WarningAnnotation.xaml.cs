/*
 * A SciChart custom annotation whose look is defined in its XAML, exposing a bindable Color that
 * defaults to black.
 */
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Visuals.Annotations;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for WarningAnnotation.xaml
    /// </summary>
    public partial class WarningAnnotation : CustomAnnotation
    {
        public WarningAnnotation()
        {
            InitializeComponent();
        }

        public Color Color
        {
            get { return (Color) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(WarningAnnotation), new PropertyMetadata(Colors.Black));
    }
}
