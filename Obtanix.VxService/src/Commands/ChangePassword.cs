/*
 * Builds the CHANGEPASSWORD request, percent-encoding the password (null is sent as empty); the
 * base Command sends it and passes the reply to the finished callback.
 */
using System;

namespace Obtanix.VxService.Commands
{
    /// <summary>Gives the logged-in account a new password (CHANGEPASSWORD, see Commands.cs).</summary>
    public class ChangePassword : Command
    {
        private readonly string _newPassword;

        public ChangePassword(string newPassword, Action<Command> finished)
            : base(finished)
        {
            _newPassword = newPassword;
        }

        protected override string Request
        {
            get { return "CHANGEPASSWORD " + Escape(_newPassword); }
        }
    }
}
