/*
 * Drives a change-password dialog on top of a ChangePasswordOperation, which is created in the
 * constructor and reports back through two callbacks. One fires when the service is ready and
 * clears the initial waiting message; the other delivers an error text. The new password and its
 * confirmation are checked locally, against the last login password and against each other, before
 * BeginExecute is called. On success the security object receives the new password and
 * FinishedOrCancelled becomes true. Dispose drops the operation, and from then on CanEnterPassword
 * and CanCommitPassword both return false.
 */
using System.Runtime.CompilerServices;
using Obtanix.DataAccess;
using Obtanix.VxService.Operations;
using System;
using System.ComponentModel;

namespace Obtanix.ToolKit
{
    public class ChangePasswordViewModel : INotifyPropertyChanged
    {

        private Obtanix.Servlink.AccountBasedSecurity _security;
        private readonly IUserInteraction _userInteraction;

        private string _password;
        private string _passwordConfirmation;

        public ChangePasswordViewModel(INetwork network, ISession session, Obtanix.Servlink.AccountBasedSecurity security, IUserInteraction userInteraction)
        {
            // Shown until ChangePasswordOpReady clears it or PasswordOpError replaces it.
            ErrorMessage = "Waiting for change password service.";
            _security = security;
            _userInteraction = userInteraction;
            // The two callbacks given here can fire after construction; each updates ErrorMessage,
            // re-raises CanEnterPassword and asks the UI to refresh.
            _changePasswordOp = new ChangePasswordOperation(network, session, ChangePasswordOpReady, PasswordOpError);
        }

        private ChangePasswordOperation _changePasswordOp;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A second call returns at once, because the nulled operation is what marks the object as
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            _changePasswordOp.Dispose();
            _changePasswordOp = null;

        }

        private bool IsDisposed
        {
            get { return null == _changePasswordOp; }
        }

        public string NewPassword
        {
            get { return _password; }
            set
            {
                _password = value;
                SignalPropertyChanged();
            }
        }

        public string PasswordConfirmation
        {
            get { return _passwordConfirmation; }
            set
            {
                _passwordConfirmation = value;
                SignalPropertyChanged();
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                SignalPropertyChanged();
            }
        }

        /// <summary>
        /// Stays null until SignalPasswordChanged sets it to true; nothing in this class sets it to
        /// false.
        /// </summary>
        private bool? _finishedOrCancelled;
        public bool? FinishedOrCancelled
        {
            get { return _finishedOrCancelled; }
            set
            {
                _finishedOrCancelled = value;
                SignalPropertyChanged();
            }
        }

        public bool CanEnterPassword
        {
            get { return !IsDisposed && _changePasswordOp.IsReady; }
        }

        /// <summary>
        /// Checks only that the service is ready and both fields are non-empty; the password rules
        /// and the match are checked later, in CommitPassword.
        /// </summary>
        public bool CanCommitPassword()
        {
            return !IsDisposed && _changePasswordOp.IsReady
                && !String.IsNullOrEmpty(NewPassword) && !String.IsNullOrEmpty(PasswordConfirmation);
        }

        public void CommitPassword()
        {
            // A failed check leaves the reason in ErrorMessage and sends nothing to the service.
            if (!CheckPasswordValidity())
            {
                return;
            }

            // SignalPasswordChanged is the completion callback and reads NewPassword when it runs,
            // not when the request is sent.
            _changePasswordOp.BeginExecute(NewPassword, SignalPasswordChanged);
        }

        private bool CheckPasswordValidity()
        {
            string invalidMessage = string.Empty;
            // The rule check compares against the password of the last login; its message stands
            // unless the mismatch test below replaces it.
            bool passesRules = ChangePasswordOperation.IsPasswordValid(_security.LastLoginCredentials.Password, NewPassword, out invalidMessage);

            // Tested after the rules so the mismatch text wins: if both checks fail, the user sees
            // only "Password must match confirmation."
            if (NewPassword != PasswordConfirmation)
            {
                invalidMessage = "Password must match confirmation.";
                passesRules = false;
            }

            // ErrorMessage is overwritten on every check, passing or failing, with whatever the
            // checks left in invalidMessage.
            ErrorMessage = invalidMessage;
            return passesRules;
        }

        private void SignalPasswordChanged()
        {
            // Hands the new password to the security object before marking the dialog finished.
            _security.ChangePassword(NewPassword);
            FinishedOrCancelled = true;
        }

        private void PasswordOpError(string message)
        {
            ErrorMessage = message;
            SignalPropertyChanged("CanEnterPassword");
            _userInteraction.RequestUIUpdate();
        }

        private void ChangePasswordOpReady()
        {
            ErrorMessage = null;
            SignalPropertyChanged("CanEnterPassword");
            _userInteraction.RequestUIUpdate();
        }

        private void SignalPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public enum ChangePasswordState
        {
            WaitingForReadyState,
            EnteringPassword,
            ChangingPassword,
            ChangePasswordFailed,
            ChangePasswordSucceeded,
            CommunicationsLost
        }
    }
}
