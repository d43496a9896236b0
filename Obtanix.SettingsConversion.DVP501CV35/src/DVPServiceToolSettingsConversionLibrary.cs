/*
 * Reports a fixed target specification string and accepts conversion only from the two source
 * specifications listed in the array.
 */
using Obtanix.SettingsConversion;

namespace Obtanix
{
public class DVPServiceToolSettingsConversionLibrary : ISettingsConversionLibrary1
{
	static string[] SupportedConversionSpecifications = new string[]{"DVP500ServiceTool_SID Version-27", "DVP501ServiceTool_SID Version-34"};

	public string Specification {
		get{ return "DVP501CServiceTool_SID Version-35"; }	
	}

	public bool CanConvertFrom(string sidSpecification)
	{
		foreach(string spec in SupportedConversionSpecifications)
		{
			// The match is exact and case-sensitive, so a null or differently cased specification
			// returns false.
			if(spec.Equals(sidSpecification))
				return true;
		}
		return false;
	}
	
	public void Convert(string sidSpecification, Obtanix.SettingsConversion.ISettingsAccess1 settingsAccess, Obtanix.SettingsConversion.IUserMessages userMessages)
	{
	}
}
}
