namespace Obtanix.ToolKit.ToolOptions
{
	/// <summary>
	/// Enum representing the different types of options objects within
	/// the ToolKit.
	/// </summary>
	public enum OptionsType
	{
		/// <summary>
		/// Developer options.
		/// </summary>
		Developer,

		/// <summary>
		/// Tool developer options.
		/// </summary>
		User,

		/// <summary>
		/// DataLogger options.
		/// </summary>
		DataLog
	}
}
