/*
 * Base view model for logging in to a secured device session. It follows the session's security
 * StateChanged event, and Update maps that state to waiting, ready or communications-lost. Derived
 * classes drive the rest of the login through LogIn, SignalCredentialsChanging, LoginSucceeded and
 * LoginFailed. Each real change of State raises PropertyChanged and then StateChanged. Until the
 * first security event arrives, State keeps its default WaitingForSecurityInformation.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;

namespace Obtanix.ToolKit.Security
{
	public abstract class SecurityLoginViewModelBase : ISecurityLoginViewModel, IDisposable, INotifyPropertyChanged
	{
		private readonly string _deviceId;
		private LoginState _state;
		private Action<bool> _credentialsChanging;

		/// <summary>
		/// This constructor sets no session, so Security must not be read, and Dispose skips
		/// unsubscribing.
		/// </summary>
		public SecurityLoginViewModelBase(string deviceId)
		{
			_deviceId = deviceId;
		}

		/// <summary>
		/// Chains to the session constructor, which subscribes to security changes, then records
		/// the device and its identifier for Header.
		/// </summary>
		public SecurityLoginViewModelBase(Device device)
			: this(device.Session)
		{
			Device = device;
			_deviceId = device.Identifier;
		}

		public SecurityLoginViewModelBase(ISession session)
		{
			Session = session;
			if (Session.SupportsSecurityLogIn)
			{
				// Only sessions that support security login are subscribed; Dispose checks the
				// same flag before unsubscribing.
				Security.StateChanged += Update;
			}
		}

		public virtual void Dispose()
		{
			if (Session != null && Session.SupportsSecurityLogIn)
			{
				Security.StateChanged -= Update;
			}
		}

		public event Action<bool> LogInAttemptCompleted;

		public event PropertyChangedEventHandler PropertyChanged;

		public event Action<LoginState> StateChanged;

		public event Action<bool> CredentialsChanging
		{
			// A new subscriber is called at once with the current CanLogin value, so it starts
			// from the present state.
			add
			{
				_credentialsChanging += value;
				value(CanLogin);
			}
			remove
			{
				_credentialsChanging -= value;
			}
		}

		public abstract bool CanLogin { get; }

		public virtual void LogIn()
		{
			if (!CanLogin)
			{
				return;
			}

			State = LoginState.LoggingIn;
		}

		public string Header
		{
			get { return "Device " + _deviceId + " is a secured device. Please log in."; }
		}

		public LoginState State
		{
			get { return _state; }
			private set
			{
				// Assigning the same state again raises no events.
				if (_state == value)
				{
					return;
				}

				_state = value;
				SignalPropertyChanged("State");
				StateChanged?.Invoke(value);
			}
		}

		protected Device Device { get; }

		protected ISession Session { get; }

		private ISecurity Security
		{
			get { return Session.Security; }
		}

		protected void LoginSucceeded()
		{
			State = LoginState.LoginSucceeded;
			SignalLoginAttemptCompleted(true);
		}

		protected virtual void LoginFailed(string failure)
		{
			State = LoginState.LoginFailed;
			SignalLoginAttemptCompleted(false);
		}

		protected void SignalCredentialsChanging()
		{
			// While communications are lost the state is kept, but subscribers still receive the
			// new CanLogin value.
			if (State != LoginState.CommunicationsLost)
			{
				State = LoginState.EnteringCredentials;
			}

			_credentialsChanging?.Invoke(CanLogin);
		}

		protected void SignalLoginAttemptCompleted(bool succeeded)
		{
			LogInAttemptCompleted?.Invoke(succeeded);
		}

		protected void SignalPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void Update()
		{
			// Communication loss takes priority over readiness; if neither applies, the model
			// waits for security information.
			if (Security.CommunicationLost)
			{
				State = LoginState.CommunicationsLost;
				return;
			}

			if (Security.CanLogin)
			{
				State = LoginState.ReadyForCredentials;
				return;
			}

			State = LoginState.WaitingForSecurityInformation;
		}

		public enum LoginState
		{
			WaitingForSecurityInformation,
			ReadyForCredentials,
			EnteringCredentials,
			LoggingIn,
			LoginFailed,
			LoginSucceeded,
			CommunicationsLost,
		}
	}
}
