/*
 * Converts plot scale settings to and from the text shown in a property editor, as either the
 * keyword Auto or a "Low: x, High: y" pair. Text output comes from PlotScale.ToString. Parsing
 * does not create a new object: it writes AutoScale, ScaleLow and ScaleHigh into the
 * IScalePropertyProvider found as the descriptor context's instance, then returns that provider's
 * PlotScale. Without such a context instance, parsing falls through to the base expandable
 * converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.ToolKit.Interfaces;

namespace Obtanix.ToolKit.Tool
{
    public class PlotScaleTypeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context,
                                          Type destinationType)
        {
            // PlotScale is reported as a valid target; string targets are accepted by the base
            // check.
            if (destinationType == typeof(PlotScale))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
                                         CultureInfo culture,
                                         object value,
                                         Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value is PlotScale plot)
                {
                    return plot.ToString();
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context,
                                            Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context,
                                           CultureInfo culture,
                                           object value)
        {
            // Parsing needs the edited object itself, because the result is stored through its
            // scale setters rather than built here.
            if (context?.Instance is IScalePropertyProvider instance)
            {
                if (value is string stringValue)
                {
                    // One message serves every format error below, so each failure tells the user
                    // both accepted forms.
                    string exceptionMessage = string.Format("The value '{0}' is in an incorrect format. Please provide the scale in the format: 'Low: value, High: value', or type 'Auto' for automatic scale value calculation.", stringValue);

                    if (string.IsNullOrEmpty(stringValue))
                    {
                        throw new ArgumentException(exceptionMessage);
                    }

                    // One part must be the Auto keyword, two parts a Low/High pair, more is
                    // rejected; "Low: 1, High: 5" splits into "Low: 1" and " High: 5".
                    string[] strScales = ((string)value).Split(',');
                    if (strScales.Length > 2)
                    {
                        throw new ArgumentException(exceptionMessage);
                    }

                    if (strScales.Length == 1)
                    {
                        // Upper-casing makes the keyword case-insensitive, so " auto " is
                        // accepted; only AutoScale is set, and the stored low and high values stay
                        // as they were.
                        if (!strScales[0].Trim().ToUpper().Equals("AUTO"))
                        {
                            throw new ArgumentException(exceptionMessage);
                        }
                        else
                        {
                            instance.AutoScale = true;
                        }
                    }
                    else if (strScales.Length == 2)
                    {
                        // Labels must come in Low-then-High order, and the check uses Contains
                        // rather than a prefix test.
                        if (!strScales[0].Trim().ToUpper().Contains("LOW:") || !strScales[1].Trim().ToUpper().Contains("HIGH:"))
                        {
                            throw new ArgumentException(exceptionMessage);
                        }

                        // "Low: 0.5" becomes " 0.5" once the label is removed; float.TryParse
                        // allows the leading space and uses the invariant culture.
                        float low = GetFloatValue(strScales[0].Trim().ToUpper().Replace("LOW:", ""));
                        float high = GetFloatValue(strScales[1].Trim().ToUpper().Replace("HIGH:", ""));

                        // The numbers are stored as given; nothing here checks that low is below
                        // high.
                        instance.AutoScale = false;
                        instance.ScaleLow = low;
                        instance.ScaleHigh = high;
                    }

                    // The returned value reflects the assignments just made on the provider.
                    return instance.PlotScale;
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Parses with the invariant culture, so the decimal point is always '.', which matches the
        /// input format since a decimal comma would already have been split off as a separator.
        /// </summary>
        private float GetFloatValue(string textValue)
        {
            float result;

            if (float.TryParse(textValue, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            else
            {
                throw new ArgumentException(string.Format("Scale value '{0}' is invalid. Please provide valid numerical value.",
                                                          textValue));
            }
        }

        /// <summary>
        /// Returning false stops the editor from rebuilding the value through CreateInstance from
        /// its expanded sub-properties.
        /// </summary>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }
    }
}
