using System;
using System.Globalization;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A linear scaling: value = device value * Multiplier + Offset. A computed parameter applies
    /// it to the value of the parameter <see cref="ParameterName"/>.
    /// </summary>
    [Serializable]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public class ExpressionDescriptor
    {
        public ExpressionDescriptor()
            : this(null, 1.0, 0.0)
        {
        }

        public ExpressionDescriptor(ParameterName parameterName, double multiplier, double offset)
        {
            ParameterName = parameterName;
            Multiplier = multiplier;
            Offset = offset;
        }

        /// <summary>
        /// Reads "name multiplier offset" or "multiplier offset" (numbers in XML form), as SID
        /// files write an Expression element.
        /// </summary>
        /// <exception cref="FormatException">The text has another form.</exception>
        public static ExpressionDescriptor Parse(string text)
        {
            var parts = (text ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            switch (parts.Length)
            {
                case 2:
                    return new ExpressionDescriptor(null, XmlConvert.ToDouble(parts[0]), XmlConvert.ToDouble(parts[1]));
                case 3:
                    return new ExpressionDescriptor(new ParameterName(parts[0]), XmlConvert.ToDouble(parts[1]), XmlConvert.ToDouble(parts[2]));
                default:
                    throw new FormatException("Expression '" + text + "' is not 'name multiplier offset'.");
            }
        }

        public ParameterName ParameterName { get; }

        public double Multiplier { get; }

        public double Offset { get; }

        public bool HasAnEffect => Multiplier != 1.0 || Offset != 0.0;

        public double Evaluate(double value) => value * Multiplier + Offset;

        /// <exception cref="DivideByZeroException">The multiplier is zero.</exception>
        public double InverseEvaluate(double value)
        {
            if (Multiplier == 0.0) throw new DivideByZeroException("An expression with multiplier 0 cannot be inverted.");
            return (value - Offset) / Multiplier;
        }

        /// <summary>The value of the expression for a base value.</summary>
        public TextValue Evaluate(TextValue baseValue)
        {
            return new TextValue(Evaluate(baseValue.AsDouble()).ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The base parameter value that gives <paramref name="value"/>, parsed in
        /// <paramref name="cultureInfo"/> and made a valid value of <paramref name="baseDataType"/>
        /// (integers are rounded).
        /// </summary>
        /// <exception cref="ArgumentException">The result is not a valid value of the base type.</exception>
        public TextValue InverseEvaluate(TextValue value, CultureInfo cultureInfo, IDataTypeDescriptor baseDataType)
        {
            double v = double.Parse(value.AsString(), NumberStyles.Float, cultureInfo ?? CultureInfo.InvariantCulture);
            double baseValue = InverseEvaluate(v);
            string text = baseDataType is IntegerDescriptor
                ? Math.Round(baseValue).ToString("R", CultureInfo.InvariantCulture)
                : baseValue.ToString("R", CultureInfo.InvariantCulture);
            return baseDataType == null ? new TextValue(text) : baseDataType.CreateValue(text);
        }

        public override string ToString()
        {
            var numbers = XmlConvert.ToString(Multiplier) + " " + XmlConvert.ToString(Offset);
            return ParameterName == null ? numbers : ParameterName.EscapedName + " " + numbers;
        }
    }
}
