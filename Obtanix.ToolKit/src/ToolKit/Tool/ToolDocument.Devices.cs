using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// What the designer changes on the tool as a whole: the devices of the online views (every
    /// online view has the same devices, the first view shows them), the settings views, the
    /// tool's image and its layout version.
    /// </summary>
    public partial class ToolDocument : ILayoutVersionProvider
    {
        /// <summary>
        /// The picture the tool is known by (kept in the tool's properties); null for none.
        /// </summary>
        public ISerializableImage ToolImage
        {
            get { return _toolProperties.ToolImage; }
            set { _toolProperties.ToolImage = value; }
        }

        /// <summary>
        /// 0 for the legacy layout, 1 for the current one (kept in the tool's properties).
        /// </summary>
        public int LayoutVersion
        {
            get { return _toolProperties.LayoutVersion; }
            set { _toolProperties.LayoutVersion = value; }
        }

        /// <summary>
        /// Adds a device running the SID's specification to every online view, under a name no
        /// device has yet ("Device 2", "Device 3", ...).
        /// </summary>
        public DeviceName AddDevice(ISidDocument sidDocument)
        {
            string name = GetUniqueDeviceName();
            foreach (var view in _onlineViews)
            {
                view.ToolDeviceToSidSpecificationsMaps.Add(new ToolDeviceToSidSpecificationsMap(new DeviceName(name), sidDocument));
            }
            MarkChanged();
            return new DeviceName(name);
        }

        /// <summary>
        /// A tool keeps at least one device.
        /// </summary>
        public bool CanRemoveDevices(DeviceName[] deviceNames)
        {
            var devices = OnlineDeviceMaps.ToList();
            int removed = devices.Count(map => deviceNames.Contains(map.Name));
            return removed > 0 && removed < devices.Count;
        }

        /// <summary>
        /// Takes the device out of every online view; the components bound to it are left
        /// without a device.
        /// </summary>
        public void RemoveDevice(DeviceName deviceName)
        {
            foreach (var view in _onlineViews)
            {
                var map = view.ToolDeviceToSidSpecificationsMaps.FirstOrDefault(candidate => Equals(candidate.Name, deviceName));
                if (map != null && view.ToolDeviceToSidSpecificationsMaps.Remove(map))
                {
                    map.SidDescriptionToSidDocumentMaps.ForEach(sidMap => sidMap.Dispose());
                }
            }
            MarkChanged();
        }

        /// <summary>
        /// The device shown under that name; null when no device has it.
        /// </summary>
        public DeviceName GetDeviceName(string name)
        {
            return OnlineDeviceMaps.Select(map => map.Name).FirstOrDefault(deviceName => deviceName != null && deviceName.LocalizedName == name);
        }

        /// <summary>
        /// Adds a settings view (an offline settings editor) named after the SID specification
        /// its settings follow; its one device gets the SID document afterwards.
        /// </summary>
        public BaseView AddSettingsView(string specification)
        {
            var view = new SettingsView(new LocalizedString(GetUniqueViewName(specification ?? DefaultSettingsViewName, _settingsViews)), null);
            AddSettingsView(view);
            return view;
        }

        private IEnumerable<ToolDeviceToSidSpecificationsMap> OnlineDeviceMaps =>
            _onlineViews.FirstOrDefault()?.ToolDeviceToSidSpecificationsMaps ?? Enumerable.Empty<ToolDeviceToSidSpecificationsMap>();

        private string GetUniqueDeviceName()
        {
            var names = new HashSet<string>(_onlineViews.SelectMany(view => view.ToolDeviceToSidSpecificationsMaps)
                .Where(map => map.Name != null)
                .SelectMany(map => new[] { map.Name.DefaultName, map.Name.LocalizedName }));
            int number = 2;
            while (names.Contains(DefaultDeviceName + " " + number))
            {
                number++;
            }
            return names.Contains(DefaultDeviceName) ? DefaultDeviceName + " " + number : DefaultDeviceName;
        }
    }
}
