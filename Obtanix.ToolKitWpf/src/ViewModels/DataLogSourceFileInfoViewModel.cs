using System;
using System.IO;
using System.Linq;
using Obtanix.ToolKit.Tool.Trending.BinaryDataLog;

namespace Obtanix.ToolKitWpf.ViewModels;
/// <summary>
/// What the file information dialog shows of one binary data log file of a source: its name, when
/// it starts and stops, and the parameters it logs.
/// </summary>
public class DataLogSourceFileInfoViewModel
{
	/// <summary>
	/// 24-hour clock with millisecond precision.
	/// </summary>
	private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

	public DataLogSourceFileInfoViewModel(BinaryDataLogBuffer dataLogBuffer)
	{
		FileName = Path.GetFileName(dataLogBuffer.FilePath);
		StartTime = dataLogBuffer.OriginalStartTime.ToString(DateFormat);
		StopTime = dataLogBuffer.LastUpdateTime.ToString(DateFormat);
		// One line per logged parameter: its label, its name and its units.
		InformationBlob = string.Join(Environment.NewLine, dataLogBuffer.DataLogParameterDescriptors
			.Select(descriptor => string.IsNullOrEmpty(descriptor.Units)
				? string.Format("{0} ({1})", descriptor.Label, descriptor.Name)
				: string.Format("{0} ({1}) [{2}]", descriptor.Label, descriptor.Name, descriptor.Units)));
	}

	public string FileName { get; }

	public string StartTime { get; }

	public string StopTime { get; }

	public string InformationBlob { get; }
}
