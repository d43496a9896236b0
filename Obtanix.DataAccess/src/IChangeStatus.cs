namespace Obtanix.DataAccess
{
    /// <summary>Tracks whether a document has unsaved changes; StatusChanged is raised when that flips.</summary>
    public partial interface IChangeStatus
    {
        event ChangeStatusEventHandler StatusChanged;

        bool HasChanges { get; }

        /// <summary>Counts a change of the parameter (a write) as a change of the document.</summary>
        void ListenForChanges(IParameter parameter);

        void StopListeningForChanges(IParameter parameter);

        void ItemChanged(object item);

        void Reset();
    }
}
