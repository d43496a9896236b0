/*
 * Declares the contract for a link that carries message exchanges to a device, and the callback
 * shapes used when the link needs account credentials or fingerprint confirmation. Each callback
 * receives an action that the handler calls to hand its answer back.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink
{
	public delegate void CredentialsRequiredDelegate(string deviceId, Action<AccountBasedSecurityCredentials> CredentialsSupplied);
	public delegate void FingerPrintConfirmationRequiredDelegate(FingerPrint fingerPrint, Action<FingerPrint> FingerPrintConfirmed);

	public interface IConnection : IDisposable
	{
		event Action CommunicationFailed;
		event Action ReconnectionStarted;

		void Send(IMessageExchange exchange);
		/// <summary>
		/// The priority overload is the one UpdateGroup and ShutdownOperation's callers pass their
		/// own priority through.
		/// </summary>
		void Send(IMessageExchange exchange, int priority);
		void AbortMessageExchange(IMessageExchange exchange);

		int RequestByteCountLimit { get; }
		int ReplyByteCountLimit { get; }
		bool AllowSlowReplies { get; set; }

		string CommunicationStatistics { get; }
		int TotalErrorCount { get; }
		bool IsOwner { get; }

		bool HasPendingExchanges { get; }
	}
}
