using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    /// <summary>
    /// Attaches a DragSourceAdapter to the element. The DataContext must implement IDragSource when
    /// attaching, or the cast throws.
    /// </summary>
    class DragSourceBehavior : Behavior<FrameworkElement>
    {
        private DragSourceAdapter _dragSourceAdapter;

        protected override void OnAttached()
        {
            base.OnAttached();

            // The Adapter is responsible for handleing the events and asking the IDragSource if it can drag items
            // The IDragSource interface is created for onject according to the data context
            _dragSourceAdapter = new DragSourceAdapter(this.AssociatedObject, (IDragSource)this.AssociatedObject.DataContext);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            _dragSourceAdapter.Dispose();
            _dragSourceAdapter = null;
        }
    }
}
