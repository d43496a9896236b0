using System;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The save operation of a protocol that has no separate save step (its writes already
    /// reach non-volatile memory): it finishes at once, on the synchronization context.
    /// </summary>
    public sealed partial class NullSaveValuesOperation : IDisposable
    {
        private Action _saveFinished;

        private NullSaveValuesOperation(Action saveFinished)
        {
            _saveFinished = saveFinished;
            SynchronizationContextProvider.Singleton.Context.Post(state => _saveFinished?.Invoke(), null);
        }

        public static IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate, ISession session)
        {
            return new NullSaveValuesOperation(saveFinishedDelegate);
        }

        public void Dispose()
        {
            _saveFinished = null;
        }
    }
}
