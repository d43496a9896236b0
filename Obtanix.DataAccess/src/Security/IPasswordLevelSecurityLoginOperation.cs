using System.Collections.Generic;

namespace Obtanix.DataAccess.Security
{
    /// <summary>A login to a security level (its number and name in the SID) with its password.</summary>
    public interface IPasswordLevelSecurityLoginOperation : ISecurityLoginOperation
    {
        KeyValuePair<int, string>? Level { get; set; }

        string Password { get; set; }
    }
}
