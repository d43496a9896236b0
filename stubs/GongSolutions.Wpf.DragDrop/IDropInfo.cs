// Stand-in for GongSolutions.Wpf.DragDrop.IDropInfo (library not served): what a drop handler reads
// (the dragged Data) and sets (Effects, NotHandled, DropTargetAdorner).
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        object Data { get; }

        DragDropEffects Effects { get; set; }

        bool NotHandled { get; set; }

        Type DropTargetAdorner { get; set; }
    }
}
