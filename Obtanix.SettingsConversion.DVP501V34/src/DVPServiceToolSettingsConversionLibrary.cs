/*
 * Reports one fixed target specification and accepts conversion only from specifications listed in
 * a static table, which currently holds a single entry.
 */
using System;
using Obtanix.SettingsConversion;

namespace Obtanix
{
    public class DVPServiceToolSettingsConversionLibrary : ISettingsConversionLibrary1
    {
        private static readonly string[] SupportedConversionSpecifications =
            { "DVP500ServiceTool_SID Version-27" };

        public string Specification => "DVP501ServiceTool_SID Version-34";

        public bool CanConvertFrom(string sidSpecification)
        {
            // string.Equals is ordinal and case-sensitive, so a null or differently cased
            // specification returns false.
            foreach (string s in SupportedConversionSpecifications)
                if (s.Equals(sidSpecification)) return true;
            return false;
        }

        public void Convert(string sidSpecification,
                            ISettingsAccess1 settingsAccess,
                            IUserMessages userMessages)
        {
        }
    }
}
