using System;

namespace Obtanix.ToolKit.ToolOptions
{
	/// <summary>
	/// Interface for ToolKit option objects.
	/// </summary>
    public interface IOptions
    {
		/// <summary>
		/// Version of an options object.
		/// </summary>
	    int Version
	    {
	        // Read-only, so callers can compare a stored options set with the current layout.
	        get; 
	    }
    }
}
