/*
 * Extends the data-access session with its live connection, change notification, and flags for
 * symbol-table and Sid support.
 */
using Obtanix.DataAccess;
using Obtanix.Update;
using Obtanix.Servlink.Request;
using Obtanix.Sid.Descriptors;
using System.ComponentModel;

namespace Obtanix.Servlink
{
	public interface ISession : DataAccess.ISession, INotifyPropertyChanged
	{
		IConnection Connection { get; }

		bool IsSymbolTableSupported { get; }
		bool IsSidAvailable { get; }
	}
}
