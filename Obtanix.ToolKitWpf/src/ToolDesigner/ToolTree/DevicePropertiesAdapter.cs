/*
 * Wraps a tool device's name map as a Node for display in a property view.
 * DevicePropertiesAdapterConverter limits the visible properties to DeviceName. The setter checks
 * the new name against the tool document before storing it. Changes of localization add-in or
 * culture raise a change for DeviceName so bound views read it again. Dispose detaches those
 * static event handlers and drops the document reference.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{ 
	[TypeConverter(typeof(DevicePropertiesAdapterConverter))]
	public class DevicePropertiesAdapter : Node, INotifyPropertyChanged
	{
		private const string DevicePropertiesCategoryName = "Device Properties";
		private readonly ToolDeviceToSidSpecificationsMap _toolDeviceToSpecificationsMap;
		/// <summary>
		/// Set to null by Dispose. After that the name setter no longer reaches the document's
		/// duplicate check.
		/// </summary>
		private ToolDocument _toolDocument;

		public DevicePropertiesAdapter(ToolDeviceToSidSpecificationsMap designedDeviceApplication, ToolDocument toolDocument)
		{
			_toolDeviceToSpecificationsMap = designedDeviceApplication;
			_toolDocument = toolDocument;

			// These are static events, so the adapter stays referenced until Dispose unsubscribes.
			LocalizationProvider.LocalizationAddInChanged += LocalizationProvider_LocalizationAddInChanged;
			LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
		}

		public void Dispose()
		{
			base.Dispose();
			LocalizationProvider.LocalizationAddInChanged -= LocalizationProvider_LocalizationAddInChanged;
			LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;
			_toolDocument = null;
		}

		[Category(DevicePropertiesCategoryName)]
		[DisplayName("Name")]
		public LocalizedString DeviceName
		{
			// A new LocalizedString is built on each read, wrapping the stored localized name.
			get => new LocalizedString(_toolDeviceToSpecificationsMap.Name.LocalizedName);
			set
			{
				// Setting the current name again returns early, so confirming an unchanged name
				// never reaches the duplicate-name check.
				if (_toolDeviceToSpecificationsMap.Name.LocalizedName.Equals(value?.DefaultText))
				{
					return;
				}
				// A name the document already has for another device ends in the ArgumentException
				// below. An empty name is rejected only after the duplicate check passes.
				if (_toolDocument != null && AllowToolDeviceNameChange(value))
				{
					if (value.DefaultText == string.Empty)
					{
						throw new ArgumentException("Empty Device name. Please try a valid name.");
					}
					_toolDeviceToSpecificationsMap.Name.LocalizedName = value.DefaultText;
				}
				else throw new ArgumentException("Another device is already named " + value.DefaultText + ". Please try a different name.");
			}
		}		
		
		private bool AllowToolDeviceNameChange(LocalizedString nameToValidate)
		{
			// The name is allowed only when the document finds no device with that name.
			return _toolDocument?.GetDeviceName(nameToValidate.ToString()) == null;
		}

		private void LocalizationProvider_LocalizationAddInChanged(bool addInAssigned)
		{
			SignalPropertyChanged(nameof(DeviceName));
		}

		private void LocalizationProvider_CurrentCultureChanged(CultureInfo culture)
		{
			SignalPropertyChanged(nameof(DeviceName));
		}
	}
}
