using System.Globalization;

namespace Obtanix.ToolKit.Tool
{
    public partial class DoubleValueSourceDescriptor
    {
        /// <summary>
        /// The value as the designer names it: the constant, or the parameter it is read from;
        /// empty when no source is chosen.
        /// </summary>
        public string ValueAsString
        {
            get
            {
                switch (_source)
                {
                    case ValueSource.Constant:
                        return _constantValue.ToString(CultureInfo.CurrentCulture);
                    case ValueSource.Parameter:
                        return ParameterName?.ToString() ?? string.Empty;
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
