/*
 * Reports which settings specification this library targets and whether a caller's specification
 * string is in its fixed list of accepted source specifications.
 */
using System;


namespace Obtanix
{
    public class DVPServiceToolSettingsConversionLibrary : SettingsConversion.ISettingsConversionLibrary1 
    {

        public string Specification
        {
            get { return "DVP503ServiceTool_SID Version-48"; }
        }

        /// <summary>
        /// Uses an exact, case-sensitive ordinal comparison, so a null argument or any difference
        /// in spacing or case returns false.
        /// </summary>
        public bool CanConvertFrom(string sidSpecification)
        {
            foreach (string s in SupportedConversionSpecifications)
            {
                if (s.Equals(sidSpecification))
                {
                    return true;
                }
            }
            return false;
        }

        public void Convert(string sidSpecification, SettingsConversion.ISettingsAccess1 settingsAccess, SettingsConversion.IUserMessages userMessages)
        {
            
        }

        /// <summary>
        /// Each entry must match a caller's specification string character for character for
        /// CanConvertFrom to accept it.
        /// </summary>
        private static string[] SupportedConversionSpecifications =
        {
            "DVP500ServiceTool_SID Version-27",
            "DVP501ServiceTool_SID Version-34",
            "DVP501CServiceTool_SID Version-35",
            "DVP502ServiceTool_SID Version-46"
        };

    }
}
