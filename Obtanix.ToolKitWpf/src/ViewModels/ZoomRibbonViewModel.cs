/*
 * Supplies the chart's zoom ribbon group, exposing the chart view model's zoom commands adapter.
 * It also offers a restore-defaults action that is always enabled and forwards to
 * ChartViewModel.RestoreDefaults.
 */
using System.ComponentModel;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.ViewModels;
public class ZoomRibbonViewModel : INotifyPropertyChanged
{
	private readonly ChartViewModel _chartViewModel;

	public event PropertyChangedEventHandler PropertyChanged;

	public ZoomRibbonViewModel(ChartViewModel chartViewModel)
	{
		_chartViewModel = chartViewModel;
	}

	public string GroupText => "Zoom";

	public ZoomCommandsAdapter ZoomCommandsAdapter => _chartViewModel.ZoomCommandsAdapter;

	public bool CanRestoreDefaults()
	{
		return true;
	}

	public void RestoreDefaults()
	{
		_chartViewModel.RestoreDefaults();
	}
}
