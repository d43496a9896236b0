namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Where a value comes from: nowhere yet, a constant, or a device parameter.
    /// </summary>
    public enum ValueSource
    {
        None,
        Constant,
        Parameter
    }
}
