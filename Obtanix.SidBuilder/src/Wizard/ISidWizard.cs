using System;

namespace Obtanix.SidBuilder.Wizard
{
	/// <summary>
	/// Delegate to handle file selection events from the first page of the SidBuilder Wizard.
	/// </summary>
	public delegate void FileSelectionEventHandler();
}
