/*
 * Receives device programming events: start, per-address data writes and the final outcome, with
 * result codes on failure.
 */
namespace Obtanix.Servlink.Programming
{
	public interface IProgrammingListener
	{
		void OnBeginProgramming();
		void OnBeginProgrammingFailed(int result);

		void OnDataWriteFailed(uint address, int result);
		void OnDataWritten(uint address);

		void OnDeviceProgrammed();
		void OnDeviceProgrammingFailed();
	}
}
