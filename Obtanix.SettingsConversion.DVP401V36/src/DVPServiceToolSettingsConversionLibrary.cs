/*
 * Converts stored settings from older SID specifications into the one reported by Specification.
 * CanConvertFrom checks the requested source against a fixed list of source specifications, and
 * Convert then picks its work by comparing against that list by position. Only the first listed
 * source needs values moved: original values under _ShaftRedundancyManagerParms keys are written
 * to _RedundancyManagerParms keys. userMessages is passed along but never used.
 */
using System;
using System.Linq;
using Obtanix.SettingsConversion;

namespace Obtanix
{
    /// <summary>
    /// This library supports conversion of the DVP-401 SID file from previous SID files.
    /// The two supported conversions are:
    /// - Conversion from SID DVP300ServiceTool_SID Version-40 => DVP401ServiceTool_SID Version-36
    /// - Conversion from SID DVP400ServiceTool_SID Version-39 => DVP401ServiceTool_SID Version-36
    /// </summary>
    public class DVPServiceToolSettingsConversionLibrary : ISettingsConversionLibrary1
    {
        /// <summary>
        /// Order matters here, because Convert selects the work by index, so index 0 must stay the
        /// source that needs the redundancy-parameter copy.
        /// </summary>
        private static string[] SupportedConversionSpecifications =
            {
            "DVP300ServiceTool_SID Version-40", 
            "DVP400ServiceTool_SID Version-39"
            };

        public string Specification
        {
            get
            {
                return "DVP401ServiceTool_SID Version-36";
            }
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so a null or differently cased
        /// specification returns false.
        /// </summary>
        public bool CanConvertFrom(string sidSpecification)
        {

            foreach (string supportedSpec in SupportedConversionSpecifications)
            {
                if (supportedSpec.Equals(sidSpecification))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts settings to the target SID specification.
        /// </summary>
        public void Convert(string sidSpecification, ISettingsAccess1 settingsAccess, IUserMessages userMessages)
        {
            // A null sidSpecification throws here, while an unsupported one falls through both
            // checks and changes nothing.
            if (sidSpecification.Equals(SupportedConversionSpecifications[0]))
            {
                ConvertForVersion300(settingsAccess, userMessages);
            }

            if (sidSpecification.Equals(SupportedConversionSpecifications[1]))
            {
                // Nothing to do here for this SID
            }

        }

        /// <summary>
        /// Reads each value from the original settings under its old key and writes it to the new
        /// key, and the alarm and shutdown limits also fill their Calc counterparts with the same
        /// number.
        /// </summary>
        private void ConvertForVersion300(ISettingsAccess1 settingsAccess, IUserMessages userMessages)
        {

            string DiffErr = settingsAccess.GetOriginalEnumeratedValue("_ShaftRedundancyManagerParms._DiffErrMode");
            settingsAccess.SetEnumeratedValue("_RedundancyManagerParms._DiffErrMode", DiffErr);

            float MaxAlarm = settingsAccess.GetOriginalFloat32Value("_ShaftRedundancyManagerParms._DualResolverMaxDiffAlarm");
            settingsAccess.SetValue("_RedundancyManagerParms._DualResolverMaxDiffAlarm", MaxAlarm);
            settingsAccess.SetValue("_RedundancyManagerParms._DualResolverMaxDiffAlarmCalc", MaxAlarm);
            settingsAccess.SetValue("_RedundancyManagerParms._DualResolverMaxDiffAlarm", MaxAlarm);

            float MaxShutdown = settingsAccess.GetOriginalFloat32Value("_ShaftRedundancyManagerParms._DualResolverMaxDiffShutdown");
            settingsAccess.SetValue("_RedundancyManagerParms._DualResolverMaxDiffShutdown", MaxShutdown);
            settingsAccess.SetValue("_RedundancyManagerParms._DualResolverMaxDiffShutdownCalc", MaxShutdown);
            settingsAccess.SetValue("_RedundancyManagerParms._DualResolverMaxDiffShutdown", MaxShutdown);

        }
    }
} // namespace Obtanix
