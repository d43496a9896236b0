namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides an implementation for the RowResizeRequestListener
    /// </summary>
    /// <remarks>
    /// This class was designed to be passed to an object to retain the ability for the object to report a request 
    /// made from a parent class but not have to adhere to a strongly typed event handler.
    /// </remarks>
	public delegate void RowResizeRequestListener();
}
