// Stand-in for GongSolutions.Wpf.DragDrop (library not served): what a drop handler reads and sets on
// each drag event over an element marked DragDrop.IsDropTarget. Data is the payload a drag source of
// this library put in the drag, or else the dragged IDataObject itself (e.g. files from the shell).
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    internal sealed class DropInfo : IDropInfo
    {
        public DropInfo(DragEventArgs e, DragInfo dragInfo)
        {
            Data = e.Data.GetDataPresent(DragDrop.DataFormat) ? e.Data.GetData(DragDrop.DataFormat) : e.Data;
            DragInfo = dragInfo;
            Effects = DragDropEffects.None;
        }

        public object Data { get; }

        /// <summary>
        /// The drag started by this library that this drop belongs to; null for a drag from elsewhere.
        /// </summary>
        public DragInfo DragInfo { get; }

        public DragDropEffects Effects { get; set; }

        public bool NotHandled { get; set; }

        public Type DropTargetAdorner { get; set; }
    }
}
