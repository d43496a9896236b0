/*
 * Login view model for seed-and-key security. The seed, the key and the login operation all come
 * from a ProgrammingSecurityLoginOperationFactory.
 */
using System.Windows.Input;
using Obtanix.Servlink;

namespace Obtanix.ToolKit.Security
{
	public class SeedKeySecurityLoginViewModel : SecurityLoginViewModelBase
	{
		private ProgrammingSecurityLoginOperationFactory _securityLoginOperationFactory;
        
		public SeedKeySecurityLoginViewModel(ProgrammingSecurityLoginOperationFactory securityLoginOperationFactory)
			: base(securityLoginOperationFactory.Session)
		{
			_securityLoginOperationFactory = securityLoginOperationFactory;
		}

        public override bool CanLogin
        {
            // The first clause also requires a non-empty key, so the whole expression reduces to
            // whether the factory's key is non-empty.
            get { return (Session.Security != null && Session.Security.CanLogin && !string.IsNullOrEmpty(_securityLoginOperationFactory.Key)) || !string.IsNullOrEmpty(_securityLoginOperationFactory.Key); }
        }

        public override void LogIn()
        {
            if (Session != null)
            {
                base.LogIn();
                // The operation's success and failure callbacks are the base LoginSucceeded and
                // LoginFailed, which set the final state and raise LogInAttemptCompleted.
                _securityLoginOperationFactory.SecurityLoginOperation.Login(LoginSucceeded, LoginFailed);
            }
        }


        public string Seed
        {
            get { return _securityLoginOperationFactory.SeedString; }
            // Assigning Seed stores nothing; it only raises a change notification, so bindings
            // read the factory's SeedString again.
            set { SignalPropertyChanged("Seed"); }
        }

        public string Key
        {
            get { return _securityLoginOperationFactory.Key.ToString(); }
            set
            {
                // The key is stored before signalling, so the state moves to EnteringCredentials
                // and subscribers receive a CanLogin value based on the new key.
                _securityLoginOperationFactory.Key = value;
                SignalCredentialsChanging();
            }
        }

	}
}
