/*
 * A shared, stateless change status that reports no changes and ignores every listen, stop, item
 * and reset call.
 */
namespace Obtanix.DataAccess
{
    /// <summary>For documents whose changes need no saving: never has changes.</summary>
    public sealed partial class NullChangeStatus : IChangeStatus
    {
        /// <summary>
        /// The private constructor leaves this as the only instance.
        /// </summary>
        public static readonly NullChangeStatus SINGLETON = new NullChangeStatus();

        private NullChangeStatus()
        {
        }

        /// <summary>
        /// Handlers are dropped on add, so StatusChanged is never raised.
        /// </summary>
        public event ChangeStatusEventHandler StatusChanged
        {
            add { }
            remove { }
        }

        public bool HasChanges => false;

        public void ListenForChanges(IParameter parameter)
        {
        }

        public void StopListeningForChanges(IParameter parameter)
        {
        }

        public void ItemChanged(object item)
        {
        }

        public void Reset()
        {
        }
    }
}
