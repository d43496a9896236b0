using System;
using System.ComponentModel;
using System.Xml;
using ParameterName = Obtanix.Sid.Descriptors.ParameterName;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
	[TypeConverter(typeof(ExpressionDescriptorConverter))]
	class ExpressionDescriptor
	{
		public ExpressionDescriptor()
		{
		}

		public ExpressionDescriptor(XmlNode expressionNode)
		{
			string constant = expressionNode.InnerText;

			// An Expression may be of the form:
			//        "{variable} {multiplier} x {offset}".  
			// Where {variable} is optional and {multiplier} and {offset} are constants.  
			// The parser will break the string into terms seperated by ' ' (space).
			// The constant portion of the expression will then be the last two elements of
			// terms (presuming there are at least two elements).
			// The parameter name, if there is one, will be all terms before that.
			string[] terms = constant.Split(new char[] { ' ' });

			// Need to have terms, and there should be at least two of them.
			if (constant == null || terms.Length < 2)
			{
				throw new ArgumentException("Expression contains too few terms.");
			}

			// The last two terms are the multiplier and offset, if present.
			string offsetString = terms[terms.Length - 1];
			// For example, "Temp 0.5 10" gives multiplier 0.5, offset 10 and parameter "Temp".
			// "0.5 10" gives the same numbers and no parameter name.
			string multiplierString = terms[terms.Length - 2];

			// Convert them to doubles;
			this._offset = XmlConvert.ToDouble(offsetString);
			this._multiplier = XmlConvert.ToDouble(multiplierString);
			// A zero multiplier is rejected both here and in the other constructor, so Multiplier
			// is never 0.
			if (_multiplier == 0) // Throw off allowing expression to be set at parse to 0
			{
				throw new ArgumentException("Multiplier cannot be zero.");
			}
			// Parameter Name will be all from beginning of string to where the multiplier
			// starts, less the white space between them.
			int paramNameEndsAt = constant.LastIndexOf(multiplierString,
				constant.LastIndexOf(offsetString) - 1);
			
			// Anything before multiplier string must be an ExpressedValue parameter name
			string paramName = constant.Substring(0, paramNameEndsAt).Trim();

			// When the name is empty, the default empty ParameterName from the field initializer
			// is kept.
			if (paramName.Length > 0)
			{
				this._paramName = new ParameterName(paramName);
			}

		}

		public ExpressionDescriptor(string paramName)
			: this(paramName, 1.0, 0.0)
		{
		}

		/// <summary>
		/// The parameter name is taken as it is stored in the file. CreateInstance passes
		/// EscapedName for this reason.
		/// </summary>
		public ExpressionDescriptor(string paramName,
			double multiplier, double offset)
		{
			// Throw off allowing expression to be set to 0
			if (multiplier == 0.0)
			{
				throw new ArgumentException("Multiplier cannot be zero.");
			}

			this._paramName = new ParameterName(paramName);
			this._multiplier = multiplier;
			this._offset = offset;
		}

		public ParameterName ParameterName
		{
			get
			{
				return (this._paramName);
			}
		}

		[DefaultValue(1.0)]
		[TypeConverter(typeof(ExpressionDescriptorConverter.MultiplierConverter))]
		public double Multiplier
		{
			get
			{
				return (this._multiplier);
			}
		}

		[DefaultValue(0.0)]
		public double Offset
		{
			get
			{
				return (this._offset);
			}
		}

		[Browsable(false)]
		public bool HasAnEffect
		{
			get
			{
				// False only for the identity case, multiplier 1 and offset 0. The comparison is
				// exact, so 1.0000001 counts as having an effect.
				return !((this._multiplier == 1) && (this._offset == 0));
			}
		}


		private double _offset = 0;
		private ParameterName _paramName = new ParameterName();
		private double _multiplier = 1;

	}
}
