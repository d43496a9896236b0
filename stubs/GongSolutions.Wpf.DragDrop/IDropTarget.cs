// Stand-in for GongSolutions.Wpf.DragDrop.IDropTarget (library not served): the drop handler that
// 009's view models implement (DataLogViewModel, PlotPropertiesPanelViewModel, QuickToolPageViewModel).
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragEnter(IDropInfo dropInfo);

        void DragOver(IDropInfo dropInfo);

        void DragLeave(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);

        void DropHint(IDropHintInfo dropHintInfo);
    }
}
