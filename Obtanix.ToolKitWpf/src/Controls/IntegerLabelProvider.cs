/*
 * Axis labels that show only whole numbers and leave every other tick blank.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using Obtanix.ToolKit;
using System;

namespace Obtanix.ToolKitWpf.Controls
{
	public class IntegerLabelProvider : RotationalLabelProvider
	{
		public IntegerLabelProvider(Obtanix.ToolKit.Tool.Plot plot) : base(plot)
		{
		}

		public override string FormatLabel(IComparable dataValue)
		{
			// The value's text must parse as a 64-bit integer. A double 3.0 prints as "3" and is
			// labelled, while 2.5 gives an empty label.
			if (false == Int64.TryParse(dataValue.ToString(), out Int64 parseResult))
			{
				return String.Empty;
			}

			return dataValue.ToString();
		}
	}
}
