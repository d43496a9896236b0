namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// A password for a numbered security level, as a level-based (password) security logs in.
    /// </summary>
    public partial class SecurityCredentials
    {
        public SecurityCredentials(int level, string password)
        {
            Level = level;
            Password = password;
        }

        public int Level { get; }

        public string Password { get; }

        public override string ToString()
        {
            return "Level " + Level;
        }
    }
}
