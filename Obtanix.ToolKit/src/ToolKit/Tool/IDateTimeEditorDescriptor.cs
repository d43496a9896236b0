namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A component that shows and edits a date and time in chosen formats.
    /// </summary>
    public interface IDateTimeEditorDescriptor
    {
        string DateFormat { get; }

        string TimeFormat { get; }
    }
}
