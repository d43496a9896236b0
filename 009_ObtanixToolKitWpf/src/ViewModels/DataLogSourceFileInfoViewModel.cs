using System.IO;
using Obtanix.ToolKit.Tool.Trending.BinaryDataLog;

namespace Obtanix.ToolKitWpf.ViewModels;
public class DataLogSourceFileInfoViewModel
{
	/// <summary>
	/// 24-hour clock with millisecond precision.
	/// </summary>
	private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

	public DataLogSourceFileInfoViewModel(BinaryDataLogBuffer dataLogBuffer)
	{
		FileName = Path.GetFileName(dataLogBuffer.FilePath);
		// The start time comes from OriginalStartTime, while the stop time is read from the file
		// header.
		StartTime = dataLogBuffer.OriginalStartTime.ToString(DateFormat);
		StopTime = dataLogBuffer.Header.StopTime.ToString(DateFormat);
		InformationBlob = dataLogBuffer.Header.InformationBlob;
	}

	public string FileName { get; }

	public string StartTime { get; }

	public string StopTime { get; }

	public string InformationBlob { get; }
}
