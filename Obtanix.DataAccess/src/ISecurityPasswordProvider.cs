namespace Obtanix.DataAccess
{
    /// <summary>
    /// Supplied by an automation script: answers a device's programming seed with the key to
    /// log in.
    /// </summary>
    public partial interface ISecurityPasswordProvider
    {
        string GetLogInCredentials(object seed);
    }
}
