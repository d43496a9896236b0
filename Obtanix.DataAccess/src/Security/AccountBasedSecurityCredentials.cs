namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// An account name and its password, as an account-based security (for example an SSH login)
    /// takes them.
    /// </summary>
    public partial class AccountBasedSecurityCredentials
    {
        public AccountBasedSecurityCredentials(string name, string password)
        {
            Name = name;
            Password = password;
        }

        public string Name { get; }

        public string Password { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
