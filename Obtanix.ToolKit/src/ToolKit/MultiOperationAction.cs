namespace Obtanix.ToolKit
{
    /// <summary>
    /// The answer to a question asked for each of several items: apply or skip this one, or all
    /// that remain.
    /// </summary>
    public enum MultiOperationAction
    {
        Skip,
        SkipRemaining,
        Apply,
        ApplyRemaining
    }
}
