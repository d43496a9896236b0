#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Effects;
using Obtanix.ToolKit.Tool;

#endregion

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for PlaceholderView.xaml
    /// </summary>
    public partial class PlaceholderView : UserControl, IParameterGroupRowView
    {
        /// <summary>   The location. </summary>
        private SerializablePoint _location;
        /// <summary>   The size. </summary>
        private SerializableSize _size;

        /// <summary>   Initializes a new instance of the PlaceholderView class. </summary>
        /// <param name="size">     The size. </param>
        /// <param name="location"> The location. </param>
        public PlaceholderView(SerializableSize size, SerializablePoint location)
        {
            _location = location;
            _size = size;
            InitializeComponent();

            // The size and location start as fixed values; the parent group clears bindings on
            // them through ClearSizeLocationBindings.
            Width = _size.Width;
            Height = _size.Height;
            Canvas.SetTop(this, _location.Y);
            Canvas.SetLeft(this, _location.X);
        }

        /// <summary>   Clears the size and location bindings. </summary>
        public void ClearSizeLocationBindings()
        {
            // Each of these properties is cleared, so the grid's layout decides the placeholder's
            // size and position.
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }
    }
}
