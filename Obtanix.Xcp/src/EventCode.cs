namespace Obtanix.Xcp
{
	/// <summary>
	/// Event packet codes.
	/// </summary>
	public enum EventCode : byte
	{
		/// <summary> The slave is entering the Resume mode. </summary>
		ResumeMode = 0x00,

		/// <summary> DAQ list configuration has been cleared. </summary>
		ClearDaq = 0x01,

		/// <summary> The slave has received a request to Store DAQ List configuration and it has finished. </summary>
		StoreDaq = 0x02,

		/// <summary> The slave has received a request to Store calibration data and it has finished. </summary>
		StoreCal = 0x03,
		
		/// <summary> The slave needs to wait some time for caller to send a command. </summary>
		CmdPending = 0x05,
		/// <summary> DAQ processor overload indicator. </summary>
		DaqOverload = 0x06,
		/// <summary> Signalling termination of a user defined clipboard session. </summary>
		SessionTerminated = 0x07,
		// Skip reserved values
		/// <summary> User defined event channel. </summary>
		User = 0xFE,

		/// <summary> Special transport layer event. </summary>
		Transport = 0xFF,
	}
}
