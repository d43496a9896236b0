namespace Obtanix.ToolKitCore.Serialization
{
	using Obtanix.DataAccess.Serialization;

	/// <summary>
	/// Reads the binary properties files of versions before 9: each stored type is found by its
	/// full name among the loaded assemblies, whatever assembly version wrote it.
	/// </summary>
	internal class AppPropLegacySerializationBinder : LegacySerializationBinderBase
	{
	}
}
