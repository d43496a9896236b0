/*
 * Scales a TimeSpan by a factor through its total seconds.
 */
using System;

namespace Obtanix.Xcp.Operation
{
	internal static class TimeSpanExtensions
	{
		public static TimeSpan MultiplyBy(this TimeSpan time, double multiplier)
		{
			return TimeSpan.FromSeconds(time.TotalSeconds * multiplier);
		}
	}
}
