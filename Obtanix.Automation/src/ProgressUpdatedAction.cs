namespace Obtanix.Automation
{
    /// <summary>
    /// Reports the progress of a firmware load: what is being done, and how many of the total bytes
    /// are done.
    /// </summary>
    public delegate void ProgressUpdatedAction(string message, int count, int totalCount);
}
