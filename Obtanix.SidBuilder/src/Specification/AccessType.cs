namespace Obtanix.SidBuilder.Specification
{
	/// <summary>
	/// Enumerates Access types.
	/// </summary>
	public enum AccessType
	{
		/// <summary>
		/// Means that the parameter is ReadOnly.
		/// </summary>
		ReadOnly = 0,
		/// <summary>
		/// Means that the parameter is ReadWrite.
		/// </summary>
		ReadWrite = 1,
		///<summary>
        /// Means that the parameter is settable only by the device and not OPC. 
        /// This access is specified for Internal Calculation parameters.
        ///</summary>
        DeviceOnlyWrite = 2,
        ///<summary>
        /// Means that the parameter is write only, hidden
        ///</summary>
        HiddenWrite = 3,
		///<summary>
        /// Means that the parameter is read only, hidden
        ///</summary>
        HiddenRead = 4,
        /// <summary>
        /// Means that the parameter is write only to device and hidden from user.
        /// </summary>
        DeviceOnlyHiddenWrite = 5,
        ///<summary>
        /// Means that the parameter is settable only by the device and not OPC. 
        /// This access is specified for Internal Calculation parameters. Additionally, this
        /// access will use a different method to access the parameter's value.
        ///</summary>
        ProgramOnlyWrite = 6,
    }
}
