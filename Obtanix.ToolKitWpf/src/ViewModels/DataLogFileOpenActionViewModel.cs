/*
 * Holds the answer from the merge-or-overlay dialog, whose wording depends on whether a current
 * chart already exists. Merge and Overlay each record their choice in DialogResult and return
 * true. When PernamentAction is set, they also store that choice as the application's default
 * file-open action.
 */
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKitWpf.ViewModels;
public class DataLogFileOpenActionViewModel
{
	public DataLogFileOpenActionViewModel(bool existingDataLogAction)
	{
		if (existingDataLogAction)
		{
			DialogText = "Would you like to merge or overlay the file(s) into the current chart?";
		}
		else
		{
			DialogText = "Would you like to merge or overlay the file(s)?";
		}
	}

	public string DialogText { get; }

	public DataLogFileOpenAction DialogResult { get; private set; }

	public bool PernamentAction { get; set; }

	public bool Merge()
	{
		DialogResult = DataLogFileOpenAction.Merge;
		if (PernamentAction)
		{
			UpdateWpfApplicationProperties();
		}
		return true;
	}

	public bool Overlay()
	{
		DialogResult = DataLogFileOpenAction.Overlay;
		if (PernamentAction)
		{
			UpdateWpfApplicationProperties();
		}
		return true;
	}

	/// <summary>
	/// Copies DialogResult, so it must run after Merge or Overlay has assigned it.
	/// </summary>
	private void UpdateWpfApplicationProperties()
	{
		WpfApplicationProperties.Singleton.DefaultDataLogFileOpenAction = DialogResult;
	}
}
