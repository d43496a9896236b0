// Stand-in for GongSolutions.Wpf.DragDrop (library not served): what a drag source is told when a drag
// starts from an element marked DragDrop.IsDragSource: the items under the mouse (the selection when
// the item pressed is part of it), and the payload and effects its handler sets.
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    internal sealed class DragInfo : IDragInfo
    {
        public DragInfo(UIElement visualSource, object sourceItem, IList sourceItems)
        {
            VisualSource = visualSource;
            SourceItem = sourceItem;
            SourceItems = sourceItems;
        }

        public UIElement VisualSource { get; }

        /// <summary>
        /// The item pressed; null when the press was not on an item.
        /// </summary>
        public object SourceItem { get; }

        /// <summary>
        /// The items dragged: the selected items when the item pressed is among them, else that item.
        /// </summary>
        public IList SourceItems { get; }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }
    }
}
