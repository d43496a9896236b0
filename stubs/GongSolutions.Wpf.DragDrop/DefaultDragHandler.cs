// Stand-in for GongSolutions.Wpf.DragDrop (library not served): the drag handler of a drag source that
// names none: it drags the item pressed, or the selected items (as a list) when several are dragged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    internal sealed class DefaultDragHandler : IDragSource
    {
        public static readonly DefaultDragHandler Instance = new DefaultDragHandler();

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return dragInfo is DragInfo info && info.SourceItems.Count > 0;
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            var info = (DragInfo)dragInfo;
            info.Data = info.SourceItems.Count == 1 ? info.SourceItems[0] : new List<object>(info.SourceItems.Cast<object>());
            info.Effects = DragDropEffects.Copy | DragDropEffects.Move;
        }

        public void Dropped(IDropInfo dropInfo)
        {
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public void DragCancelled()
        {
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            return false;
        }
    }
}
