namespace Obtanix.ToolKit.ToolOptions
{
	/// <summary>
	/// Interface for tool specific options.
	/// </summary>
    public interface IToolOptions : IOptions
    {
	    /// <summary>
	    /// Notify all changes everytime a property is changed.
	    /// </summary>
        void NotifyChanges();
    }
}
