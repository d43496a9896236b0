/*
 * Edits a working copy of the application's default data grid column configuration. The
 * constructor deep-copies the stored default, and edits touch only that copy. SaveConfiguration
 * writes a fresh deep copy back. RestoreDefaultColumnsConfiguration resets the copy in place to
 * the built-in data log columns, so it too takes effect only after saving.
 */
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ViewModels;
public class DataGridColumnsConfigurationViewModel
{
	public DataGridColumnsConfigurationViewModel()
	{
		ColumnsConfiguration = WpfApplicationProperties.Singleton.DefaultDataGridColumnsConfiguration.DeepCopy();
	}

	public DataGridColumnsConfiguration ColumnsConfiguration { get; }

	public virtual void SaveConfiguration()
	{
		WpfApplicationProperties.Singleton.DefaultDataGridColumnsConfiguration = ColumnsConfiguration.DeepCopy();
	}

	public bool CanSetDefaultColumnsConfiguration { get; private set; }

	public void SetAsDefaultColumnsConfiguration()
	{
	}

	public void RestoreDefaultColumnsConfiguration()
	{
		ColumnsConfiguration.Update(DataGridColumnsConfiguration.GetDefaultDataLogColumnsConfiguration());
	}
}
