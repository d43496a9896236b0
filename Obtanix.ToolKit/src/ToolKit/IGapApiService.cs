namespace Obtanix.ToolKit
{
    /// <summary>
    /// Reaches the GAP application that produced the device's application, e.g. to show the
    /// field behind a parameter. Registered only where the licence allows it.
    /// </summary>
    public interface IGapApiService
    {
        /// <summary>
        /// True while a GAP application can be reached.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// Shows the field of that full name in GAP; failures are told through userInteraction.
        /// </summary>
        void GoToField(string fullFieldName, IUserInteraction userInteraction);
    }
}
