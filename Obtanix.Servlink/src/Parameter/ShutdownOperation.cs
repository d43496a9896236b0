/*
 * Sends one Shutdown request as soon as it is constructed and maps the reply onto two callbacks.
 * NotSupported or Success go to the finished callback; a security lockout or any other failure
 * goes to the failed callback with a message.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request.Programming;

namespace Obtanix.Servlink.Parameter
{
	public class ShutdownOperation : IDisposable
	{
		/// <summary>
		/// The session must already hold a Connection, because the request is sent from this
		/// constructor.
		/// </summary>
		public ShutdownOperation(Action<SessionRequestResult> finishedDelegate, Action<string> failedDelegate, ISession session)
		{
			_shutdownFinished = finishedDelegate;
			_shutdownFailed = failedDelegate;
			session.Connection.Send(new Shutdown(ReplyReceived));
		}

		public void Dispose()
		{
		}

		private void ReplyReceived(Request.Request request)
		{
			// Support is checked first, so the lockout and success flags are only consulted for a
			// supported request.
			if (!request.IsSupported)
			{
				_shutdownFinished(SessionRequestResult.NotSupported);
			}
			else if (request.IsSecurityLockout)
			{
				_shutdownFailed("The current security level is not authorized to lock device I/O.");
			}
			else if (!request.DidSucceed)
			{
				_shutdownFailed("The attempt to lock device I/O failed.");
			}
			else
			{
				_shutdownFinished(SessionRequestResult.Success);
			}

			// Clearing both callbacks releases the caller's delegates once the reply is handled.
			_shutdownFinished = null;
			_shutdownFailed = null;
		}

		private Action<SessionRequestResult> _shutdownFinished;
		private Action<string> _shutdownFailed;
	}
}
