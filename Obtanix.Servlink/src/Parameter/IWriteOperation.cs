/*
 * Contract for writing one text value through a session; the finished delegate reports success and
 * the value written, and Abort cancels the write.
 */
using Obtanix.Sid;

namespace Obtanix.Servlink.Parameter
{
	public delegate void WriteOperationFinishedDelegate(bool didSucceed, TextValue writtenValue);

	public interface IWriteOperation
	{
		bool WriteAllowed { get; }

		void SendWriteValue(TextValue newValue, WriteOperationFinishedDelegate finished, int priority, object writeLock);

		void SendWriteValue2(TextValue newValue, WriteOperationFinishedDelegate finished, int priority, object writeLock);

		ISession Session { set; }

		void Abort();
	}
}
