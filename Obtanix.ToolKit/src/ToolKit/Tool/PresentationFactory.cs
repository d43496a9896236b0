namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Makes the views of a tool's control descriptors for a front end, which derives from it.
    /// The designer's component building hands it on, with the descriptors it builds, to the
    /// design surface that places them.
    /// </summary>
    public abstract class PresentationFactory
    {
    }
}
