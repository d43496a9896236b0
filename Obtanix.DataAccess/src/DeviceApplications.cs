/*
 * Wraps the map collection so that added and removed designed devices are announced and every
 * member's PropertyChanged is re-raised through ToolDevicePropertyChanged. Maps of other kinds are
 * hooked for property changes but not announced.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Obtanix.DataAccess
{
    /// <summary>The devices of a tool as the designer lists them, by position or by name, with change events.</summary>
    [Serializable]
    public partial class DeviceApplications : ToolDeviceToSidSpecificationsMaps
    {
        /// <summary>
        /// The events' backing fields are not serialized, so subscribers are not written with the
        /// collection and are null after deserialization.
        /// </summary>
        [field: NonSerialized]
        public event Action<DesignedDeviceApplication> ToolDeviceAdded;

        [field: NonSerialized]
        public event Action<DesignedDeviceApplication> ToolDeviceRemoved;

        [field: NonSerialized]
        public event PropertyChangedEventHandler ToolDevicePropertyChanged;

        /// <summary>
        /// The index counts only DesignedDeviceApplication members; ElementAt throws when it is out
        /// of range.
        /// </summary>
        public DesignedDeviceApplication this[int index] => this.OfType<DesignedDeviceApplication>().ElementAt(index);

        /// <summary>The device with the default name, or null.</summary>
        public DesignedDeviceApplication this[string name] => this.OfType<DesignedDeviceApplication>().FirstOrDefault(d => d.Name != null && d.Name.DefaultName == name);

        public override void Add(ToolDeviceToSidSpecificationsMap map)
        {
            base.Add(map);
            map.PropertyChanged += DevicePropertyChanged;
            var device = map as DesignedDeviceApplication;
            if (device != null)
            {
                ToolDeviceAdded?.Invoke(device);
            }
        }

        public override bool Remove(ToolDeviceToSidSpecificationsMap map)
        {
            bool removed = base.Remove(map);
            // Unhooking and the event happen only when the map was actually in the collection.
            if (removed)
            {
                map.PropertyChanged -= DevicePropertyChanged;
                var device = map as DesignedDeviceApplication;
                if (device != null)
                {
                    ToolDeviceRemoved?.Invoke(device);
                }
            }
            return removed;
        }

        private void DevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender stays the map whose property changed.
            ToolDevicePropertyChanged?.Invoke(sender, e);
        }
    }
}
