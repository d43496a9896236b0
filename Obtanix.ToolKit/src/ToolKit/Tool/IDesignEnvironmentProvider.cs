namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Has the design environment of a view while it is designed; null otherwise.
    /// </summary>
    public interface IDesignEnvironmentProvider
    {
        IDesignEnvironment DesignEnvironment { get; }
    }
}
