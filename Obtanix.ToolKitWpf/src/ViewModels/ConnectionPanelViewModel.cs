/*
 * Backs the connection panel by wrapping a NetworkSelectionViewModel that it builds itself and
 * handing connect and cancel requests to the injected connection view model, stopping device
 * scanning first in both cases. It listens to three event sources. Device add or remove events
 * trigger a network refresh, but only while the configuration panel is showing. Changes to
 * application properties and to the network property store both surface as a PropertyChanged for
 * UseDefaultPort. Dispose detaches these handlers, disposes the device monitor and the selection
 * view model, and nulls the latter.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;

namespace Obtanix.ToolKitWpf.ViewModels;
public class ConnectionPanelViewModel : IDisposable, INotifyPropertyChanged
{
	private readonly IConnectionViewModel _connectionViewModel;

	private NetworkSelectionViewModel _networkSelectionViewModel;

	private readonly INetworkPropertiesStore _networkPropertiesStore;

	private readonly DeviceMonitorService _deviceMonitorService;

	public event PropertyChangedEventHandler PropertyChanged;

	public ConnectionPanelViewModel(INetworksProvider networksProvider, NetworkCollection networks, IConnectionViewModel connectionViewModel, INetworkPropertiesStore networkPropertiesStore, IServiceProvider serviceProvider, IUserInteraction userInteraction)
	{
		_networkPropertiesStore = networkPropertiesStore;
		// Going through the private setter raises PropertyChanged for NetworkSelectionViewModel,
		// though no listener can be attached yet while the constructor runs.
		NetworkSelectionViewModel = new NetworkSelectionViewModel(networks, false, _networkPropertiesStore, serviceProvider, networksProvider, userInteraction);
		_deviceMonitorService = new DeviceMonitorService();
		_deviceMonitorService.DeviceAddedOrRemoved += DeviceAddedOrRemoved;
		_connectionViewModel = connectionViewModel;
		ApplicationProperties.Singleton.PropertyChanged += ApplicationPropertyChanged;
		_networkPropertiesStore.NetworkPropertiesChanged += NetworkPropertiesChanged;
	}

	private void DeviceAddedOrRemoved()
	{
		// The null check allows a null connection view model; with one, device changes are simply
		// ignored.
		if (_connectionViewModel != null && _connectionViewModel.ShowingConfigurationPanel)
		{
			RefreshNetworks();
		}
	}

	private void NetworkPropertiesChanged()
	{
		SignalPropertyChanged("UseDefaultPort");
	}

	public void Dispose()
	{
		ApplicationProperties.Singleton.PropertyChanged -= ApplicationPropertyChanged;
		_networkPropertiesStore.NetworkPropertiesChanged -= NetworkPropertiesChanged;
		if (_deviceMonitorService != null)
		{
			_deviceMonitorService.DeviceAddedOrRemoved -= DeviceAddedOrRemoved;
			_deviceMonitorService.Dispose();
		}
		if (NetworkSelectionViewModel != null)
		{
			NetworkSelectionViewModel.Dispose();
			// After this, CanConnect and CanRefreshNetworks return false, while Connect and
			// CancelConnection would dereference null, so the view must not invoke them after
			// disposal.
			NetworkSelectionViewModel = null;
		}
	}

	public NetworkSelectionViewModel NetworkSelectionViewModel
	{
		get
		{
			return _networkSelectionViewModel;
		}
		private set
		{
			_networkSelectionViewModel = value;
			SignalPropertyChanged("NetworkSelectionViewModel");
		}
	}

	public bool UseDefaultPort
	{
		get
		{
			// Reads and writes go straight to NetworkPropertiesStore.Singleton; the setter raises
			// nothing itself, and change notification comes back through the two event handlers.
			return NetworkPropertiesStore.Singleton.UseDefaultPort;
		}
		set
		{
			NetworkPropertiesStore.Singleton.UseDefaultPort = value;
		}
	}

	public void CancelConnection()
	{
		// Scanning stops before the connection view model is told to cancel.
		NetworkSelectionViewModel.StopScanningDevices();
		_connectionViewModel.CancelConnectionConfiguration();
	}

	public bool CanConnect()
	{
		return NetworkSelectionViewModel != null && NetworkSelectionViewModel.CanConnect;
	}

	public void Connect()
	{
		NetworkSelectionViewModel.StopScanningDevices();
		// Passes whatever network is selected at call time; CanConnect is the guard the view is
		// expected to check first.
		_connectionViewModel.DeviceConnectionRequested(NetworkSelectionViewModel.SelectedNetwork);
	}

	private bool CanRefreshNetworks
	{
		get
		{
			return NetworkSelectionViewModel != null && NetworkSelectionViewModel.CanRefreshNetworks;
		}
	}

	private void RefreshNetworks()
	{
		if (CanRefreshNetworks)
		{
			NetworkSelectionViewModel.RefreshNetworks();
		}
	}

	private void ApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Only the default-port setting is relayed; every other application property change is
		// ignored.
		if (e.PropertyName.Equals(WpfApplicationProperties.UseDefaultPortName))
		{
			SignalPropertyChanged("UseDefaultPort");
		}
	}

	private void SignalPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
