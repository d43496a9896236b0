// Stand-in for GongSolutions.Wpf.DragDrop.DropTargetAdorners (library not served): names the adorner
// kind a drop handler asks for (IDropInfo.DropTargetAdorner); nothing is drawn.
using System;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        public static Type Highlight
        {
            get { return typeof(HighlightAdorner); }
        }

        private sealed class HighlightAdorner
        {
        }
    }
}
