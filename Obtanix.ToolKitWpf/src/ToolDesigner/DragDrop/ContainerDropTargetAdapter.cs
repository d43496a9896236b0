/*
 * Bridges WPF drag-and-drop events on one element to an IDropTarget. The constructor turns on
 * AllowDrop and subscribes four handlers, and Dispose turns it off and unsubscribes them. Each
 * handler first sets the drag effect through UpdateEffects and then calls the target. Enter
 * creates the preview and highlight adorners, and over forwards only when the target accepts the
 * data. Drop hands over the event, and leave removes both adorners. Each handler marks the event
 * handled.
 */
using System;
using System.Windows;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    public class ContainerDropTargetAdapter : IDisposable
    {
        private FrameworkElement _dropTargetElement;
        private IDropTarget      _dropTarget;

        public ContainerDropTargetAdapter(FrameworkElement dropTargetElement, IDropTarget dropTarget)
        {
            _dropTargetElement = dropTargetElement;
            _dropTarget = dropTarget;

            _dropTargetElement.AllowDrop = true;
            _dropTargetElement.DragEnter += TargetElementDragEnter;
            _dropTargetElement.DragOver  += TargetElementDragOver;
            _dropTargetElement.DragLeave += TargetElementDragLeave;
            _dropTargetElement.Drop      += TargetElementDrop;
        }

        public void Dispose()
        {
            _dropTargetElement.AllowDrop = false;
            _dropTargetElement.DragEnter -= TargetElementDragEnter;
            _dropTargetElement.DragOver  -= TargetElementDragOver;
            _dropTargetElement.DragLeave -= TargetElementDragLeave;
            _dropTargetElement.Drop      -= TargetElementDrop;
        }

        private void TargetElementDragEnter(object sender, DragEventArgs e)
        {
            this.UpdateEffects(e);

            _dropTarget.CreateDropPreviewAdorner(e);
            _dropTarget.CreateHighlightAdorner(e);
            e.Handled = true;
        }

        /// <summary>
        /// Picks the effect. It is None when the target rejects the data or the source allows
        /// neither Move nor Copy. When both are allowed, it is Move unless Ctrl is held, in which
        /// case it is Copy. If exactly one of the two is allowed, Effects is left as it arrived.
        /// </summary>
        private void UpdateEffects(DragEventArgs e)
        {
            if (!_dropTarget.AllowDrop(e.Data))
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            else if (((e.AllowedEffects & DragDropEffects.Move) == 0) &&
                     ((e.AllowedEffects & DragDropEffects.Copy) == 0))
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            else if (((e.AllowedEffects & DragDropEffects.Move) != 0) &&
                     ((e.AllowedEffects & DragDropEffects.Copy) != 0))
            {
                e.Effects = ((e.KeyStates & DragDropKeyStates.ControlKey) == 0) ? DragDropEffects.Move : DragDropEffects.Copy;
            }
        }

        private void TargetElementDragOver(object sender, DragEventArgs e)
        {
            this.UpdateEffects(e);

            // Checked again here because UpdateEffects only sets Effects and does not stop the
            // forwarding call.
            if (_dropTarget.AllowDrop(e.Data))
                _dropTarget.OnDragOver(sender, e);

            e.Handled = true;
        }

        private void TargetElementDrop(object sender, DragEventArgs e)
        {
            this.UpdateEffects(e);

            _dropTarget.Drop(e);
            e.Handled = true;
        }

        private void TargetElementDragLeave(object sender, DragEventArgs e)
        {
            this.UpdateEffects(e);

            _dropTarget.RemoveDropPreviewAdorner();
            _dropTarget.RemoveHighlightAdorner();
            e.Handled = true;
        }
    }
}
