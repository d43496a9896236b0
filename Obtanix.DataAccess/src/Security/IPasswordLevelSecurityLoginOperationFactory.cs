namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// The security of a device whose users log in to one of its security levels with that
    /// level's password: makes the login operation, which takes the level and the password.
    /// </summary>
    public interface IPasswordLevelSecurityLoginOperationFactory
    {
        IPasswordLevelSecurityLoginOperation CreateLoginOperation();
    }
}
