namespace Obtanix.ToolKit
{
    /// <summary>
    /// The answer to a yes/no/cancel question.
    /// </summary>
    public enum UserSelection
    {
        Yes,
        No,
        Cancel
    }
}
