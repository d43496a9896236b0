using System;
using System.Windows.Forms;

namespace Obtanix.SidBuilder.Wizard
{
	/// <summary>
	/// The basic interface required for using a WizardRunner
	/// </summary>
	public interface IWizardUI: IWin32Window, IDisposable
	{
		/// <summary>
		/// Gets/sets the enabled state of the traditional "Next" button used in wizards
		/// </summary>
		bool NextButtonEnabled { get; set; }

		/// <summary>
		/// Gets/sets the caption (UI text) on the traditional "Next" button used in wizards
		/// </summary>
		string NextButtonText { get; set; }

		/// <summary>
		/// Gets/sets the enabled state of the traditional "Cancel" button used in wizards
		/// </summary>
		bool CancelButtonEnabled { get; set; }

		/// <summary>
		/// Gets/sets the visibility state of the traditional "Cancel" button used in wizards
		/// </summary>
		bool CancelButtonVisible { get; set; }

		/// <summary>
		/// Sets the displayed UI panel to the given panel, and sets the title and subtitle text
		/// </summary>
		void SwitchPanel(Control panel, string title, string subtitle);

		/// <summary>
		/// Gets the currently visible panel
		/// </summary>
		Control CurrentPanel { get; }

		/// <summary>
		/// Fires when the traditional "Next" button is clicked on the user interface
		/// </summary>
		event EventHandler NextButtonClicked;

		/// <summary>
		/// Fires when the traditional "Cancel" button is clicked on the user interface
		/// </summary>
		event EventHandler CancelButtonClicked;

		/// <summary>
		/// Shows the "wait" cursor and does whatever else it can to indicate that the UI is busy
		/// </summary>
		void ShowBusyState();

		/// <summary>
		/// Shows the "ready" cursor and does whatever else it can to indicate that the UI is ready for user input
		/// </summary>
		void ShowReadyState();

		/// <summary>
		/// Simulates having the user click the traditional "Next" button on the user interface
		/// </summary>
		void NextButtonPerformClick();

		/// <summary>
		/// Shows a message box
		/// </summary>
		void ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon);

		/// <summary>
		/// Gets or sets the current cursor in the user interface
		/// </summary>
		Cursor Cursor { get; set; }

		/// <summary>
		/// Closes the user interface, ending the dialog it is shown in
		/// </summary>
		void Close();
	}
}
