/*
 * Gives the tool properties panel its own drag-drop adorner and decides how mouse-downs on it
 * change the selection. When multiselect is on, a click goes to the base designer's multiselect
 * handling. Otherwise the designer records the mouse-down state and makes itself the only selected
 * item. Removing the adorner uses the one stored by the last add, so the two calls must come in
 * pairs.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    using ToolKit.ToolGraph;

    using Tool;
    using System.Windows.Documents;

    using ToolKit;
    using ToolKit.Tool;

    public class ToolPropertiesDesigner : Designer
    {
        private readonly SelectionService _selectionService;

        /// <summary>
        /// Set by AddDragDropAdorner and read by RemoveDragDropAdorner. It stays null until an add
        /// has run.
        /// </summary>
        private Adorners.DragDropAdorner    _dragDropAdorner;

        public ToolPropertiesDesigner(ToolPropertiesPanelView element, SelectionService selectionService, IContainerDesigner parentDesigner, Stack<IToolGraphNode> parentStack, IServiceProvider serviceProvider) :
            base(element, selectionService, parentDesigner, parentStack, serviceProvider, true)
        {
            _selectionService = selectionService;
        }

        protected override void AddDragDropAdorner(
            AdornerLayer    adornerLayer,
            FrameworkElement element)
        {
            _dragDropAdorner = new Adorners.DragDropAdorner(element);
            _dragDropAdorner.MouseDown += DragDropAdorner_MouseDown;

            adornerLayer.Add(_dragDropAdorner);
        }

        protected override void RemoveDragDropAdorner(AdornerLayer adornerLayer)
        {
            // The handler is detached before the adorner leaves the layer, so the removed adorner
            // keeps no reference to this designer.
            _dragDropAdorner.MouseDown -= DragDropAdorner_MouseDown;

            adornerLayer.Remove(_dragDropAdorner);
        }

        private void DragDropAdorner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsMultiselectEnabled)
            {
                // Do normal multiselect style mouse down
                MouseDownOccurred(e);
            }
            else
            {
                // The mouse-down state is recorded before the selection changes.
                CaptureStateOnMouseDown(e);

                // Clearing first means this designer ends up as the sole selection rather than
                // being added to the current one.
                _selectionService.ClearSelection();
                _selectionService.Select(this);
            }
        }
    }
}
