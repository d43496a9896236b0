using System.Windows;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// View model for a custom message box that includes
    /// a 'Don't Show Again' checkbox.
    /// </summary>
    public class YesNoDontShowAgainMessageBoxViewModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="title">Title of the message box.</param>
        /// <param name="message">Message to display in the message box.</param>
        public YesNoDontShowAgainMessageBoxViewModel(string title, string message)
        {
            // The checkbox state is independent of Result, so a 'No' answer can still come back
            // with DontShowAgain set.
            Title = title;
            Message = message;
            // Defaults to No, so closing the window without choosing reads as No.
            Result = MessageBoxResult.No;
        }

        /// <summary>
        /// Title of the message box.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Message of the message box.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The state of the 'Don't show again' checkbox.
        /// </summary>
        public bool DontShowAgain { get; set; }

        /// <summary>
        /// Result of the message box.
        /// </summary>
        public MessageBoxResult Result { get; private set; }

        /// <summary>
        /// Indicates that the user selected 'Yes'.
        /// </summary>
        public void YesSelected() => Result = MessageBoxResult.Yes;

        /// <summary>
        /// Indicates that the user selected 'No' or completed
        /// the dialog by some other means (ex. 'X' of the window).
        /// </summary>
        public void NoSelected() => Result = MessageBoxResult.No;
    }
}
