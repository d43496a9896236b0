namespace Obtanix.ToolKitWpf.Tool
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// User control for the simple chart.
    /// </summary>
    public partial class XYChartView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XYChartView"/> class.
        /// </summary>
        public XYChartView()
        {
            this.InitializeComponent();

            DependencyProperty property = Control.BorderBrushProperty;

            // Binds BorderBrush only if the markup or a style has not already bound it, so an
            // existing binding is never replaced. The converter is looked up by key in the merged
            // resources. InitializeComponent must run first, or the lookup finds nothing.
            if (!BindingOperations.IsDataBound(this, property))
            {
                var binder = new Binding("BorderFill");
                binder.Converter = (IValueConverter)this.Resources["BrushToSerializableGradientConverter"];
                BindingOperations.SetBinding(this, property, binder);
            }
        }
    }
}
