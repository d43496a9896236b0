/*
 * Tree node for one tool device, a child of DevicesTreeNode. Its name follows the device's
 * localized name and refreshes on culture change, add-in change or rename. When selected, it hands
 * its own DevicePropertiesAdapter to the selection service, so the property view can edit the
 * device name. Dispose unhooks the static and rename handlers and disposes the adapter.
 */
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class DeviceTreeNode : ToolTreeNode
	{
		private readonly ToolDeviceToSidSpecificationsMap _toolDeviceToSpecificationsMap;
		private DevicePropertiesAdapter _deviceProperties;
		private readonly ToolKitSelectionService _selectionService;

		public DeviceTreeNode(ToolDeviceToSidSpecificationsMap designedDeviceApplication, ToolDocument toolDocument, ToolKitSelectionService selectionService, DevicesTreeNode parent)
			: base(() => { return designedDeviceApplication.Name.ToString(); }, "DeviceTreeXAML", parent)
		{
			_toolDeviceToSpecificationsMap = designedDeviceApplication;

			LocalizationProvider.CurrentCultureChanged += CurrentCultureChanged;
			LocalizationProvider.LocalizationAddInChanged += LocalizationAddInChanged;

			_toolDeviceToSpecificationsMap.Name.Renamed += ToolDeviceNameChanged;
			// One adapter per node; it is disposed together with this node.
			_deviceProperties = new DevicePropertiesAdapter(designedDeviceApplication, toolDocument);
			_selectionService = selectionService;
		}

		public override void Dispose()
		{
			base.Dispose();
			LocalizationProvider.CurrentCultureChanged -= CurrentCultureChanged;
			LocalizationProvider.LocalizationAddInChanged -= LocalizationAddInChanged;
			_toolDeviceToSpecificationsMap.Name.Renamed -= ToolDeviceNameChanged;

			if (_deviceProperties != null)
			{
				// The adapter is disposed as well because it holds its own static localization
				// subscriptions.
				_deviceProperties.Dispose();
				_deviceProperties = null;
			}
		}

		public ToolDeviceToSidSpecificationsMap ToolDeviceToSpecificationsMap => _toolDeviceToSpecificationsMap;

		public override bool IsCreateNewSupported => false;
		
		public override bool IsMoveUpSupported => false;

		public override bool IsMoveDownSupported => false;

		public override void UserSelectionInDesignerChanged()
		{ 
			base.UserSelectionInDesignerChanged();
			// A selection change in the designer clears this node's tree selection.
			IsSelected = false;
		}

		protected override void OnSelectionChanged()
		{
			if (IsSelected)
			{
				// Selecting pushes the adapter rather than the device map, so only the properties
				// the adapter's converter allows are shown.
				_selectionService.Select(this, _deviceProperties);
			}
			else
			{
				_selectionService.Deselect(this);
			}
		}

		private void CurrentCultureChanged(CultureInfo obj)
		{
			SignalPropertyChanged(nameof(Name));
		}

		private void LocalizationAddInChanged(bool changed)
		{
			SignalPropertyChanged(nameof(Name));
		}

		private void ToolDeviceNameChanged(string obj)
		{
			SignalPropertyChanged(nameof(Name));
		}
	}
}
