using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// The view of an LED (LedViewDescriptor), shown by a LedViewModel.
    /// </summary>
    public partial class LedView : UserControl, IParameterGroupRowView
    {
        public LedView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A parameter group sizes and places its rows itself.
        /// </summary>
        public void ClearSizeLocationBindings()
        {
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }
    }
}
