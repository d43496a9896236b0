namespace Obtanix.ToolKit.ToolOptions
{
	public enum OptionsInitalizationStatus
	{
		/// <summary>
		/// Tells where the current options came from, and NotInitialized means nothing has been
		/// loaded yet.
		/// </summary>
		NotInitialized,
		InitializedFromWpf,
		InitializedDefault,
		InitializedFromOptionFile,

		/// <summary>
		/// The names the options store initializer gives the same states.
		/// </summary>
		NotLoaded = NotInitialized,
		Migrated = InitializedFromWpf,
		Default = InitializedDefault,
		Loaded = InitializedFromOptionFile
	}
}
