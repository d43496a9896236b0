namespace Obtanix.DataAccess
{
    public partial interface IParameterDocument
    {
        /// <summary>Stops a save to non-volatile memory that is still running; its callbacks are not called.</summary>
        void CancelSave();
    }
}
