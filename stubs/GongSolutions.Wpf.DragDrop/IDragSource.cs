// Stand-in for GongSolutions.Wpf.DragDrop.IDragSource (library not served): the drag handler that
// 009's SearchableParameterTreeViewModel and DataLogParameterTreeViewModel implement.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);

        bool CanStartDrag(IDragInfo dragInfo);

        void Dropped(IDropInfo dropInfo);

        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);

        void DragCancelled();

        bool TryCatchOccurredException(Exception exception);
    }
}
