namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// Handed to the user interface when a device in its boot loader asks for a programming
    /// login; the protocol's factory collects what its login needs, then SecurityLoginOperation
    /// logs in.
    /// </summary>
    public partial interface IProgrammingSecurityLoginOperationFactory
    {
        ISession Session { get; }

        ISecurityLoginOperation SecurityLoginOperation { get; }
    }
}
