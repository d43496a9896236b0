/*
 * Formats the hovered time for the chart cursor. Overlaid data and data spanning one day or less
 * that was last updated today show the time only. Date-stamped data covering more than a day, or
 * last updated on another day, also shows the date.
 */
using Obtanix.ToolKit.ToolOptions;
using System;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Controls
{
	/// <summary>
	/// Handles displaying the correct cursor format when the chart is hovered.
	/// </summary>
	public class CursorTextProvider
	{
		private const String TimeFormat = "HH:mm:ss.fff";

		private const String DateTimeFormat = "dd-MMM-yyyy" + "\n" + "HH:mm:ss.fff";

		internal Obtanix.ToolKit.Tool.Trending.DataLogging.DataLogBase DataLog { get; set; }
		internal DataLogOptions DataLogOptions { get; set; }

		public string GetCursorText(DateTime date)
		{
			if (this.DataLogOptions != null && this.DataLogOptions.IsOverlayed)
			{
				return date.ToString(TimeFormat);
			}

			// DataLog must be set whenever DataLogOptions is null or not overlaid, otherwise this
			// line throws.
			if (this.DataLog.IsDateTimeStampedData)
			{
				// For example, a 36-hour span gives TotalDays 1.5, so the date is shown. A 2-hour
				// span last updated today shows the time only.
				if ((this.DataLog.CurrentTimeSpan.TotalDays > 1.0) ||
					(this.DataLog.LastUpdateTime.Date != DateTime.Now.Date))
				{
					return date.ToString(DateTimeFormat);
				}
			}

			return date.ToString(TimeFormat);
		}
	}
}
