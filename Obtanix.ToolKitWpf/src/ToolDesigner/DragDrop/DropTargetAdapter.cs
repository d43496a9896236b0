/*
 * Makes a designer's element a drop target and forwards its drag events to the parent designer
 * when that parent implements IDropTarget. Every handler does nothing when the designer is itself
 * an IDropTarget. Otherwise each handler first sets the drag effect and then calls the parent:
 * enter creates preview and highlight adorners, over reports the position, drop hands over the
 * data, and leave removes the adorners. Dispose turns dropping off and detaches the handlers.
 */
using System;
using System.Windows;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    public class DropTargetAdapter : IDisposable
    {
        private FrameworkElement _dropTargetElement;
        private Designer _designer;
        /// <summary>
        /// This is null when the designer has no parent or the parent is not an IDropTarget; the
        /// handlers then only update effects.
        /// </summary>
        private IDropTarget _parentDesigner;

        public DropTargetAdapter(FrameworkElement dropTargetElement, Designer designer)
        {
            _dropTargetElement = dropTargetElement;
            _designer          = designer;

            if (designer.ParentDesigner != null && designer.ParentDesigner is IDropTarget)
                _parentDesigner = (IDropTarget)designer.ParentDesigner;

            _dropTargetElement.AllowDrop = true;
            _dropTargetElement.DragEnter += new DragEventHandler(TargetElementDragEnter);
            _dropTargetElement.DragOver  += new DragEventHandler(TargetElementDragOver);
            _dropTargetElement.DragLeave += new DragEventHandler(TargetElementDragLeave);
            _dropTargetElement.Drop      += new DragEventHandler(TargetElementDrop);
        }

        public void Dispose()
        {
            _dropTargetElement.AllowDrop = false;
            // A new delegate for the same method and target compares equal, so these removals
            // detach the handlers added in the constructor.
            _dropTargetElement.DragEnter -= new DragEventHandler(TargetElementDragEnter);
            _dropTargetElement.DragOver  -= new DragEventHandler(TargetElementDragOver);
            _dropTargetElement.DragLeave -= new DragEventHandler(TargetElementDragLeave);
            _dropTargetElement.Drop      -= new DragEventHandler(TargetElementDrop);
        }


        private void TargetElementDragEnter(object sender, DragEventArgs e)
        {
            if (_designer is IDropTarget)
                return;

            UpdateEffects(e);

            if (_parentDesigner != null)
            {
                _parentDesigner.CreateDropPreviewAdorner(e);
                _parentDesigner.CreateHighlightAdorner(e);
                // Marking the routed event handled keeps outer elements from processing the same
                // drag.
                e.Handled = true;
            }
        }

        private void UpdateEffects(DragEventArgs e)
        {
            // With neither Move nor Copy allowed, nothing can drop. When both are allowed, Ctrl
            // picks Copy and otherwise Move; when only one is allowed, Effects stays as the event
            // supplied it.
            if ((e.AllowedEffects & DragDropEffects.Move) == 0 && (e.AllowedEffects & DragDropEffects.Copy) == 0)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            if ((e.AllowedEffects & DragDropEffects.Move) != 0 &&
                (e.AllowedEffects & DragDropEffects.Copy) != 0)
            {
                e.Effects = (e.KeyStates & DragDropKeyStates.ControlKey) != 0
                                ? DragDropEffects.Copy
                                : DragDropEffects.Move;
            }
        }

        private void TargetElementDragOver(object sender, DragEventArgs e)
        {
            if (_designer is IDropTarget)
                return;

            UpdateEffects(e);

            // Only drags over a DragDropAdorner are forwarded, with the adorner's Parent as the
            // sender, and only if the parent designer accepts the data.
            if (_parentDesigner != null && _parentDesigner.AllowDrop(e.Data) &&  (sender is DragDropAdorner))
            {
                _parentDesigner.OnDragOver(((DragDropAdorner)sender).Parent, e);
                e.Handled = true;
            }
        }

        private void TargetElementDrop(object sender, DragEventArgs e)
        {
            if (_designer is IDropTarget)
                return;

            UpdateEffects(e);

            if (_parentDesigner != null)
            {
                _parentDesigner.Drop(e);
                e.Handled = true;
            }
        }

        private void TargetElementDragLeave(object sender, DragEventArgs e)
        {
            if (_designer is IDropTarget)
                return;

            UpdateEffects(e);

            if (_parentDesigner != null)
            {
                _parentDesigner.RemoveDropPreviewAdorner();
                _parentDesigner.RemoveHighlightAdorner();
                e.Handled = true;
            }
        }		
	}
}
