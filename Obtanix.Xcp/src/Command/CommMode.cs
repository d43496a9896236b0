using System;

namespace Obtanix.Xcp.Command
{
	/// <summary>
	/// Communication Mode Basic
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum CommModeBasic : byte
	{
		/// <summary>
		/// Set when the slave supports the optional communication mode information.
		/// </summary>
		Optional = 0x80,

		SlaveBlockMode = 0x40,

		/// <summary>
		/// AddressGranularity1 and AddressGranularity0 together form a two-bit field, not two
		/// independent flags.
		/// </summary>
		AddressGranularity1 = 0x04,

		AddressGranularity0 = 0x02,

		/// <summary>
		/// Clear for one byte order, set for the other.
		/// </summary>
		ByteOrder = 0x01,
	}

	/// <summary>
	/// Communication Mode Optional
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum CommModeOptional : byte
	{
		InterleavedMode = 0x02,

		MasterBlockMode = 0x01,
	}

	/// <summary>
	/// Communication Mode PGM
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum CommModePgm : byte
	{
		SlaveBlockMode = 0x40,

		InterleavedMode = 0x02,

		MasterBlockMode = 0x01,
	}

	/// <summary>
	/// Current Resource Protection
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum CurrentResourceProtection : byte
	{
		Pgm = 0x10,

		Stim = 0x08,

		Daq = 0x04,

		CalPag = 0x01,
	}

	/// <summary>
	/// Current Session Status
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum CurrentSessionStatus : byte
	{
		Resume = 0x80,

		DaqRunning = 0x40,

		ClearDaqReq = 0x08,

		StoreDaqReq = 0x04,

		StoreCalReq = 0x01,
	}

	/// <summary>
	/// Event Properties
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum DaqEventProperties : byte
	{
		Stim = 0x08,

		Daq = 0x04,
	}

	/// <summary>
	/// Bits 7 and 6 together hold a two-bit identification field type, and bits 3 to 0 hold a
	/// four-bit optimisation type, so test these as fields, not single flags.
	/// </summary>
	[Flags]
	public enum DaqKeyByte : byte
	{
		IdentificationFieldType1 = 0x80,

		IdentificationFieldType0 = 0x40,

		AddressExtensionDaq = 0x20,

		AddressExtensionODT = 0x10,

		OptimizationType3 = 0x08,

		OptimizationType2 = 0x04,

		OptimizationType1 = 0x02,

		OptimizationType0 = 0x01,
	}

	/// <summary>
	/// DAQ List Properties
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum DaqListProperties : byte
	{
		Stim = 0x08,

		Daq = 0x04,

		EventFixed = 0x02,

		Predefined = 0x01,
	}

	/// <summary>
	/// DAQ Properties
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum DaqProperties : byte
	{
		OverloadEvent = 0x80,

		OverloadMsb = 0x40,

		PidOffSupported = 0x20,

		TimestampSupported = 0x10,

		BitStimSupported = 0x08,

		ResumeSupported = 0x04,

		PrescalerSupported = 0x02,

		/// <summary>
		/// The configuration type bit chooses between a static and a dynamic DAQ setup.
		/// </summary>
		DaqConfigType = 0x01,
	}

	/// <summary>
	/// DAQ Timestamp Unit
	/// </summary>
    public enum DaqTimestampUnit
	{
		DaqTimestampUnit1ns = 0x00,

		DaqTimestampUnit10ns = 0x01,

		DaqTimestampUnit100ns = 0x02,

		DaqTimestampUnit1us = 0x03,

		DaqTimestampUnit10us = 0x04,

		DaqTimestampUnit100us = 0x05,

		DaqTimestampUnit1ms = 0x06,

		DaqTimestampUnit10ms = 0x07,

		DaqTimestampUnit100ms = 0x08,

		DaqTimestampUnit1s = 0x09,
	}

	/// <summary>
	/// Get DAQ List Current Mode
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum GetDaqListCurrentMode : byte
	{
		Resume = 0x80,

		Running = 0x40,

		PidOff = 0x20,

		Timestamp = 0x10,

		/// <summary>
		/// Direction tells a DAQ list from a STIM list.
		/// </summary>
		Direction = 0x02,

		Selected = 0x01,
	}

	/// <summary>
	/// Get Segment Current Mode
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum GetSegmentCurrentMode : byte
	{
		Freeze = 0x01,
	}

	/// <summary>
	/// PAG Properties
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum PagProperties : byte
	{
		FreezeSupported = 0x01,
	}

	/// <summary>
	/// Page Properties
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum PageProperties : byte
	{
		/// <summary>
		/// Each flag tells whether one kind of access is allowed while the ECU or the XCP master is
		/// also using the page.
		/// </summary>
		XcpWriteAccessWithEcu = 0x20,

		XcpWriteAccessWithoutEcu = 0x10,

		XcpReadAccessWithEcu = 0x08,

		XcpReadAccessWithoutEcu = 0x04,

		EcuAccessWithXcp = 0x02,

		EcuAccessWithoutXcp = 0x01,
	}

	/// <summary>
	/// PGM Properties
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum PgmProperties : byte
	{
		NonSeqPgmRequired = 0x80,

		NonSeqPgmSupported = 0x40,

		EncryptionRequired = 0x20,

		EncryptionSupported = 0x10,

		CompressionRequired = 0x08,

		CompressionSupported = 0x04,

		FunctionalMode = 0x02,

		AbsoluteMode = 0x01,
	}

	/// <summary>
	/// Resource
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum Resource : byte
	{
		Pgm = 0x10,

		Stim = 0x08,

		Daq = 0x04,

		CalPag = 0x01,
	}

	/// <summary>
	/// Set CAL Page Mode
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum SetCalPageMode : byte
	{
		/// <summary>
		/// All applies the page to every segment; Xcp and Ecu choose which side's active page to
		/// change, and both may be set together.
		/// </summary>
		All = 0x80,

		Xcp = 0x02,

		Ecu = 0x01,
	}

	/// <summary>
	/// Set DAQ List Mode
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum SetDaqListModeMode : byte
	{
		PidOff = 0x20,

		Timestamp = 0x10,

		Direction = 0x02,
	}

	/// <summary>
	/// Set Request Mode
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum SetRequestMode : byte
	{
		ClearDaqReq = 0x08,

		StoreDaqReq = 0x04,

		StoreCalReq = 0x01,
	}

	/// <summary>
	/// Set Segment Mode Mode
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum SetSegmentModeMode : byte
	{
		Freeze = 0x01,
	}

	/// <summary>
	/// Timestamp Mode
	/// </summary>
	[Flags]
	// TSQ-ignore
	public enum TimestampMode : byte
	{
		/// <summary>
		/// Bits 7 to 4 hold a DaqTimestampUnit value, bits 2 to 0 hold the timestamp size, and bit
		/// 3 stands alone.
		/// </summary>
		Unit3 = 0x80,

		Unit2 = 0x40,

		Unit1 = 0x20,

		Unit0 = 0x10,

		TimestampFixed = 0x08,

		Size2 = 0x04,

		Size1 = 0x02,

		Size0 = 0x01,
	}
}
