// Stand-in for GongSolutions.Wpf.DragDrop.IDropHintInfo (library not served): only passed to
// IDropTarget.DropHint, whose implementations in 009 read nothing from it.
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropHintInfo
    {
    }
}
