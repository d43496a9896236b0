namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A component that edits a number, optionally by slow and fast steps given as percentages
    /// of the parameter's range.
    /// </summary>
    public interface INumericEditorDescriptor
    {
        NumberFormat NumberFormat { get; }

        bool AllowSlowIncrement { get; }

        bool AllowFastIncrement { get; }

        uint SlowIncrementPercentage { get; }

        uint FastIncrementPercentage { get; }
    }
}
