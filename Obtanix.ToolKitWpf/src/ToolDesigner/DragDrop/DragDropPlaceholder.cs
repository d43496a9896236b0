using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    public class DragDropPlaceholder : FrameworkElement
    {
        private readonly IControlDescriptor _controlDescriptor;

        public DragDropPlaceholder(IControlDescriptor controlDescriptor)
        {
            _controlDescriptor = controlDescriptor;
            Canvas.SetTop(this, _controlDescriptor.Location.Y);
            Canvas.SetLeft(this, _controlDescriptor.Location.X);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(_controlDescriptor.Size.Width, _controlDescriptor.Size.Height);
        }

        /// <summary>
        /// These hide FrameworkElement.Width and Height and read the descriptor's size; layout uses
        /// MeasureOverride.
        /// </summary>
        public double Width { get { return _controlDescriptor.Size.Width; } }
        public double Height { get { return _controlDescriptor.Size.Height; } }
    }
}
