namespace Obtanix.ToolKit.SaveValues
{
    /// <summary>
    /// Save Values disabled view model
    /// </summary>
    public class SaveValuesDisabledViewModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="disabledMessage">The message to be used in the disabled view</param>
        /// <param name="confirmationMessage">The optional confirmation message to prompt the user to proceed after reviewing the disabled message</param>
        /// <param name="proceedMessage">The optional proceed message animating the Proceed button</param>
        public SaveValuesDisabledViewModel(string disabledMessage, string confirmationMessage, string proceedMessage)
        {
            // Null or empty messages are allowed. Each one has an Available flag that reports
            // false for them.
            this.DisabledMessage = disabledMessage;
            // This message is optional. ConfirmationMessageAvailable is false when it is null or
            // empty.
            this.ConfirmationMessage = confirmationMessage;
            // This message is optional. ProceedMessageAvailable is false when it is null or empty.
            this.ProceedMessage = proceedMessage;
        }

        /// <summary>
        /// Get the disabled message
        /// </summary>
        public string DisabledMessage { get; }

        /// <summary>
        /// Whether the disabled message is available
        /// </summary>
        public bool DisabledMessageAvailable => !string.IsNullOrEmpty(this.DisabledMessage);

        /// <summary>
        /// Get the optional confirmation message to prompt the user to proceed after reviewing the disabled message
        /// </summary>
        public string ConfirmationMessage { get; }

        /// <summary>
        /// Whether the confirmation message is available
        /// </summary>
        public bool ConfirmationMessageAvailable => !string.IsNullOrEmpty(this.ConfirmationMessage);

        /// <summary>
        /// Get the optional proceed message animating the Proceed button
        /// </summary>
        public string ProceedMessage { get; }

        /// <summary>
        /// Whether the proceed message is available
        /// </summary>
        public bool ProceedMessageAvailable => !string.IsNullOrEmpty(this.ProceedMessage);
    }
}
