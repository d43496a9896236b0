using System;

namespace Obtanix.DataAccess
{
    public partial class ParameterDocument
    {
        /// <summary>The save to non-volatile memory that SaveValues started, until it is cancelled.</summary>
        private IDisposable _saveOperation;

        public void CancelSave()
        {
            _saveOperation?.Dispose();
            _saveOperation = null;
        }
    }
}
