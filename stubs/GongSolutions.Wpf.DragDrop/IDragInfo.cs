// Stand-in for GongSolutions.Wpf.DragDrop.IDragInfo (library not served): a drag source sets the
// payload (Data) and the allowed Effects when a drag starts.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        object Data { get; set; }

        DragDropEffects Effects { get; set; }
    }
}
