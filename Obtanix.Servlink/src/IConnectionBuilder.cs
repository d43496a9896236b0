/*
 * Contract for building an IConnection asynchronously: the result arrives through the finished
 * callback and progress through StatusChanged. Only the initial creation also routes credential
 * and fingerprint requests to the caller's handlers.
 */
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using static Obtanix.DataAccess.Status;
using Obtanix.Sid;

namespace Obtanix.Servlink
{
	public interface IConnectionBuilder : System.IDisposable
	{
		void CreateConnection(System.Action<IConnection> finished, CredentialsRequiredDelegate credentialsRequired, 
			FingerPrintConfirmationRequiredDelegate fingerPrintConfirmationRequired, System.Action<SessionStatus> StatusChanged);

		void Reconnect(System.Action<IConnection> finished, System.Action<SessionStatus> StatusChanged);
		void WaitForReconnect(System.Action<IConnection> finished, System.Action<SessionStatus> StatusChanged);

		string ConnectionIdentifier { get; }
		object Credentials { get; }
	}
}
