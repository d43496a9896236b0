/*
 * Exposes a run-button descriptor's settings to the UI and, when executed, starts the descriptor's
 * command as a process. The display properties read straight through to the descriptor.
 * HighlightedButtonText returns matches only when the highlight targets ButtonText, and a change
 * to the descriptor's HighlightedProperty re-raises it. Execute turns a relative non-URL command
 * into an absolute path under the current tool document's folder and starts it with the arguments.
 * If that fails as not found for a relative command, it retries with the command as typed; any
 * other failure goes to ReportError, which traces the details and tells the user.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{

	public class RunButtonViewModel : ComponentViewModelBase
	{
        /// <summary>
        /// The unchecked cast is needed because the hex literal is larger than int.MaxValue.
        /// ReportError compares it with NativeErrorCode only to write an extra trace line; the
        /// message shown to the user does not change.
        /// </summary>
        const int NoBrowserErrorCode = unchecked((int)0x800401F5);
        /// <summary>
        /// Native code that IsFileNotFoundError treats as "not found"; it drives both the retry in
        /// Execute and the "Command path not found." message.
        /// </summary>
        const int NoFileSpecifiedErrorCode = 2; 

        private readonly RunButtonDescriptor _descriptor;
        private readonly IUserInteraction _userInteraction;
        private readonly IToolDocumentProvider _toolDocumentProvider;

        public RunButtonViewModel(RunButtonDescriptor descriptor, 
                                    IToolDocumentProvider toolDocumentProvider,
                                    System.IServiceProvider serviceProvider,
                                    IUserInteraction userInteraction)
            : base(descriptor, serviceProvider)
		{
			_descriptor = descriptor;
            _userInteraction = userInteraction;
            _toolDocumentProvider = toolDocumentProvider;
        }

        private bool IsFileNotFoundError(Exception ex)
        {
            // Any exception that is not a Win32Exception gives false here, including
            // FileNotFoundException, which ReportError checks separately.
            return ex is Win32Exception && ((Win32Exception) ex).NativeErrorCode == NoFileSpecifiedErrorCode;
        }

        #region PropertyFeilds

        public string Command
		{
			get { return _descriptor.Command; }
		}

		public string CommandArguments
		{
			get { return _descriptor.CommandArguments; }
		}

		public LocalizedString ButtonText
		{
			get { return _descriptor.ButtonText; }
		}

        public MatchCollection HighlightedButtonText
        {
            get
            {
                // Null means the button text has no highlight: either nothing is highlighted or
                // the highlight is on another descriptor property.
                if (_descriptor.HighlightedProperty != null && _descriptor.HighlightedProperty.PropertyName == "ButtonText")
                {
                    return _descriptor.HighlightedProperty.MatchingTextValues;
                }
                return null;
            }
        }

        public SerializableColor TextColor
		{
			get { return _descriptor.TextColor; }
		}

		public SerializableColor ButtonColor
		{
			get { return _descriptor.ButtonColor; }
		}

		public SerializableFontSize FontSize
		{
			get { return _descriptor.FontSize; }
		}

		public Animation Animation
		{
			get { return _descriptor.Animation; }
		}

		#endregion

		/// <summary>
		/// The description is passed as a delegate, so it is read from the descriptor each time the
		/// delegate runs rather than fixed now.
		/// </summary>
		protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
		{
			return
				new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider,
														() => _descriptor.HelpInformation.Description);
		}

		#region ICommand
		/// <summary>
		/// Always true, even with no command set; Execute itself returns silently when Command is
		/// null or empty.
		/// </summary>
		public bool CanExecute()
		{
			return true;
        }
    
		public void Execute(object parameter)
		{
			if (string.IsNullOrEmpty(Command))
				return;

            string commandText = Command;
            // URLs skip path resolution and reach Process.Start unchanged; only non-URL commands
            // are made absolute.
            if (!RunButtonDescriptor.IsUrlValid(Command))
            {
                try
                {
                    if (!Path.IsPathRooted(Command))
                    {
                        // Example: a tool saved as C:\Tools\a.tool with Command "bin\run.exe"
                        // gives C:\Tools\bin\run.exe. A tool without a directory has not been
                        // saved, so the user is told so and nothing runs.
                        string toolPath = Path.GetDirectoryName(_toolDocumentProvider.ToolDocument.FileName);
                        if (string.IsNullOrEmpty(toolPath))
                        {
                            _userInteraction.InformUser("ToolKit", "You must save the tool before executing a relative path.");
                            return;
                        }
                        commandText = Path.Combine(toolPath, commandText);
                    }
                    // Normalizes segments such as ".."; a malformed path throws here and is
                    // reported instead of being passed to Process.Start.
                    commandText = Path.GetFullPath(commandText);
                }
                catch (Exception ex)
                {
                    ReportError(ex);
                    return;
                }
            }
            try
            {
                Process.Start(commandText, CommandArguments);
            }
            catch (Exception ex)
			{
                // Fallback for relative commands only: when the path built under the tool folder
                // was not found, the command is retried as typed so Process.Start resolves it
                // itself. Rooted commands and all other errors go straight to ReportError.
                if (IsFileNotFoundError(ex) && !System.IO.Path.IsPathRooted(Command))
                {
                    try
                    {
                        Process.Start(Command, CommandArguments);
                    }
					catch (Exception ex2)
                    {
                        // Only the retry's error is reported; the first failure is dropped.
                        ReportError(ex2);    
                    }
				}
				else
				{
                    ReportError(ex);
                }
			}
		}

        /// <summary>
        /// The user sees only the short message; the command, arguments, exception message and
        /// stack trace go to the trace output.
        /// </summary>
        private void ReportError(Exception e)
        {
            string message = "Failed to execute command.";
            
            if (e is Win32Exception && ((Win32Exception) e).NativeErrorCode == NoBrowserErrorCode)
            {
                Trace.WriteLine("Browser isn't registered properly");
            }
            // Covers both the managed exception type and the native Win32 code checked by
            // IsFileNotFoundError.
            if (e is FileNotFoundException || IsFileNotFoundError(e))
            {
                message = "Command path not found.";
            }

            Trace.WriteLine(message + " Command: '" + Command + "', CommandArguments: '" + CommandArguments
                + "', Message: '" + e.Message + "', \n" + e.StackTrace);
            _userInteraction.InformUser("ToolKit", message + "\n\nSee the diagnostic log for more information.");
		}

        #endregion

		protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
		{
			base.DescriptorPropertyChanged(e);

			// HighlightedButtonText is derived from HighlightedProperty, so bindings must be told
			// that it changed as well.
			if (e.PropertyName == "HighlightedProperty")
			{
				SignalPropertyChanged("HighlightedButtonText");
			}
		}
    }
}
