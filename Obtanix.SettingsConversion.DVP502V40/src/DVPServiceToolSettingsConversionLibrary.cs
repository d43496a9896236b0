/*
 * Identifies itself by a fixed target specification string and reports a source specification as
 * convertible only when it exactly equals one entry of a static list of older specifications.
 */
using Obtanix.SettingsConversion;

namespace Obtanix
{  
	  public class DVPServiceToolSettingsConversionLibrary : ISettingsConversionLibrary1
		{
			public string Specification { get { return "DVP502ServiceTool_SID Version-40"; } }

      public bool CanConvertFrom(string sidSpecification)
			{
				// The comparison uses string.Equals, which is ordinal and case-sensitive, so a
				// null or differently cased sidSpecification returns false.
				foreach (string s in SupportedConversionSpecifications)
				  if (s.Equals(sidSpecification)) return true;
				return false;
			}

      public void Convert(string sidSpecification, ISettingsAccess1 settingsAccess, IUserMessages userMessages)
			{
			}

			//---------------------------------------------
			private static string[] SupportedConversionSpecifications = new string[]
				{
					"DVP500ServiceTool_SID Version-27",
          "DVP501ServiceTool_SID Version-34",
          "DVP501CServiceTool_SID Version-35",
				};
		}  
}
