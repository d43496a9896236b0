using System;
using System.Linq;
using Obtanix.SettingsConversion;

namespace Obtanix
{
    /// <summary>
    /// Conversion library that sits on the disk next to the .exe file for a managed C# service tool.
    /// The library should be identified in the .sid manifest file.
    /// The name of the library as specified in the manifest file must match the name of this class. 
    /// The name of the namespace must also match the .sid file.
    /// </summary>
    public class DVPServiceToolSettingsConversionLibrary : ISettingsConversionLibrary1
    {
        /// <summary>
        /// The list of specifications that are supported to convert from 
        /// </summary>
        private static string[] SupportedConversionSpecifications = { 
            "DVP500ServiceTool_SID Version-27", 
            "DVP501ServiceTool_SID Version-34", 
            "DVP501CServiceTool_SID Version-35", 
            "DVP502ServiceTool_SID Version-40"};

        /// <summary>
        /// The Manifest details for the file that this library knows how to consume
        /// It looks like "DVP502ServiceTool_SID Version-46" or similar
        /// </summary>
        public string Specification 
        { 
            get 
            { 
                // This string must stay out of SupportedConversionSpecifications so that a file
                // already in the current format is not offered for conversion. It separates "SID"
                // and "Version" with a space, unlike the hyphen and underscore in the file name.
                return "DVP502ServiceTool_SID Version-46"; 
            } 
        }

        /// <summary>
        /// Checks if the library can be used to convert from the given specification
        /// </summary>
        /// <param name="sidSpecification">The specification of the non-current sid file. 
        /// It looks like "DVP502ServiceTool_SID Version-46" or similar</param>
        /// <returns>True if the library knows how to migrate from the supplied specification</returns>
        public bool CanConvertFrom(string sidSpecification)
        {
            // Matching uses string.Equals on each list entry, so it is exact, case-sensitive and
            // ordinal. Extra whitespace or different casing causes a rejection. A null argument
            // matches nothing and ends in false rather than throwing.
            foreach (string specification in SupportedConversionSpecifications)
                if (specification.Equals(sidSpecification)) 
                    return true;
            // Reached for any input not in the list, including null, an empty string and the
            // current Version-46 specification, which the list leaves out.
            return false;
        }

        /// <summary>
        /// Converts the file using the given access to the settings file.
        /// </summary>
        /// <param name="sidSpecification">The version of the existing file. It looks like "DVP502ServiceTool_SID Version-46" or similar.</param>
        /// <param name="settingsAccess">The accessor for reading and writing from the user's current application settings file that should be updated</param>
        /// <param name="userMessages">It is expected that a typical conversion library would have two modes - one interactive that is responsible for updating the settings and 
        /// confirming with the user throguh dialog boxes etc, and another "silent" mode where some information about quite what was changed is returned to the system.
        /// This object allows any conversion library to consistently notify the user that something is happening without the need to know what 
        /// mode it is in.</param>
        public void Convert(string sidSpecification, ISettingsAccess1 settingsAccess, IUserMessages userMessages)
        {
        }
    }
}
