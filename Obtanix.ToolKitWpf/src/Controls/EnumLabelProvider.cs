using Obtanix.Localize;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using System;
using System.Linq;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Controls
{
	/// <summary>
	/// Enumeration axis label provider.
	/// </summary>
	public class EnumLabelProvider : IntegerLabelProvider
	{
		#region Fields
		private readonly ParameterValueLog _parameterValueLog;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="EnumLabelProvider"/> class.
		/// </summary>
		/// <param name="plot">The plot.</param>
		public EnumLabelProvider(Obtanix.ToolKit.Tool.Plot plot) : base(plot)
		{
			_parameterValueLog = plot.ParameterValueLog;
		}
		#endregion

		#region Label Provider Override

		/// <summary>
		/// Format value label for display on Y axis
		/// </summary>
		/// <param name="dataValue">Data Value to Format</param>
		/// <returns>Enumeration</returns>
		public override string FormatLabel(IComparable dataValue)
		{
			// The integer form is computed first so a value without a matching enumeration element
			// still gets a numeric label.
			string defaultValue = base.FormatLabel(dataValue);

			// The cast requires dataValue to box a double; another boxed numeric type throws.
			// Equality is exact, so only element values that are stored exactly will match.
			LocalizedEnumeration.Element element =
				_parameterValueLog.Enumeration.Elements.FirstOrDefault(element1 => element1.NonLocalizedElement.Value == (double)dataValue);

			if (element != null)
			{
				return _parameterValueLog.Enumeration.GetDisplayString(element.DefaultText);
			}
			else
			{
				return defaultValue;
			}
		}
		#endregion
	}
}
