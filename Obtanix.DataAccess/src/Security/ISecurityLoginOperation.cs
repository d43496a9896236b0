using System;

namespace Obtanix.DataAccess.Security
{
    /// <summary>One login attempt, started by Login and ended by one of its callbacks.</summary>
    public partial interface ISecurityLoginOperation
    {
        void Login(Action succeeded, Action<string> failed);
    }
}
