/*
 * Routes a settings conversion request to a converter chosen by the source SID specification
 * string, and reports one fixed target specification. The constructor fills a table that maps each
 * accepted source specification to a conversion action, and every entry points to the same action,
 * which builds a fresh DVP54188082Version45Converter and runs it. CanConvertFrom performs the same
 * table lookup that Convert relies on, and Convert throws for any specification missing from the
 * table.
 */
using System;
using System.Collections.Generic;
using Obtanix.SettingsConversion;

namespace Obtanix
{
    public class ConversionClassLibrary : ISettingsConversionLibrary2
    {
        /// <summary>
        /// Returned by Specification. It is not itself a key in the table, so CanConvertFrom
        /// returns false for it.
        /// </summary>
        private const string TargetSpecification = "DVP 5418-8082- Version-45";

        /// <summary>
        /// Holds only the converter built by the most recent Convert call, because each call
        /// replaces it.
        /// </summary>
        private DVP54188082Version45Converter _DVP54188082Version45Converter;
        /// <summary>
        /// Keys use the default ordinal, case-sensitive string comparison, so spaces, dashes and
        /// suffixes such as "NEW" or "A" must match character for character.
        /// </summary>
        private readonly Dictionary<string, Action<string, ISettingsAccess2, IUserMessages>> _conversionClasses =
            new Dictionary<string, Action<string, ISettingsAccess2, IUserMessages>>();

        public ConversionClassLibrary()
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so listing a
            // specification twice would make the constructor fail. Keys that share a version
            // number but have different part numbers, such as "7030NEW Version-162" and "7116NEW
            // Version-162", are separate entries.
            _conversionClasses.Add("DVP500ServiceTool_SID Version-25", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP501ServiceTool_SID Version-34", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP502ServiceTool_SID Version-40", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP300ServiceTool_SID Version-40", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP400ServiceTool_SID Version-39", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP401ServiceTool_SID Version-36", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP500ServiceTool_SID Version-27", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP501CServiceTool_SID Version-35", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP502ServiceTool_SID Version-46", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP503ServiceTool_SID Version-48", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7999- Version-45", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7956- Version-42", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7707A Version-202", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7592NEW Version-197", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7432NEW Version-195", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7339NEW Version-178", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7178A Version-176", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7116NEW Version-165", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7030NEW Version-162", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-6873A Version-129", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-6873A Version-98", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7030NEW Version-126", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-6873A Version-107", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7030NEW Version-137", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7116NEW Version-138", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-6873A Version-123", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7030NEW Version-154", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7116NEW Version-157", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7178A Version-168", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7339NEW Version-170", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-6873A Version-126", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7030NEW Version-159", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7116NEW Version-162", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7178A Version-173", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7339NEW Version-175", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7432NEW Version-192", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7707A Version-199", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-6873A Version-127", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7030NEW Version-160", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7116NEW Version-163", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7178A Version-174", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7339NEW Version-176", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7432NEW Version-193", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7592NEW Version-195", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7707A Version-200", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7956- Version-39", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-7999- Version-41", ExecuteDVP54188082Version45Converter);
            _conversionClasses.Add("DVP 5418-8082- Version-42", ExecuteDVP54188082Version45Converter);
        }

        public string Specification
        {
            get { return TargetSpecification; }
        }

        /// <summary>
        /// Returns true only for an exact key match. A null argument makes ContainsKey throw
        /// ArgumentNullException rather than return false.
        /// </summary>
        public bool CanConvertFrom(string sidSpecification)
        {
            return _conversionClasses.ContainsKey(sidSpecification);
        }

        public void Convert(string sidSpecification, ISettingsAccess2 settingsAccess, IUserMessages userMessages)
        {
            // An unknown specification raises a plain Exception without a message. This check
            // gives the same answer as CanConvertFrom.
            if (!_conversionClasses.ContainsKey(sidSpecification))
            {
                throw new Exception();
            }
            // The source specification is forwarded so the converter can pass it to
            // ConversionManager along with the fixed target file name.
            _conversionClasses[sidSpecification].Invoke(sidSpecification, settingsAccess, userMessages);
        }

        /// <summary>
        /// The converter is built for each call, so each call runs with its own specification and
        /// settings access.
        /// </summary>
        private void ExecuteDVP54188082Version45Converter(string sidSpecification, ISettingsAccess2 settingsAccess, IUserMessages userMessages)
        {
            // A new converter is built on each call and stored in the field, replacing the
            // previous one, so no state carries over between conversions.
            _DVP54188082Version45Converter = new DVP54188082Version45Converter(sidSpecification, settingsAccess);
            _DVP54188082Version45Converter.Convert(userMessages);
        }
    }
}
