using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// A view that edits a settings file offline: one device, the SID specification its settings
    /// follow, and designed pages.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class SettingsView : BaseView
    {
        /// <summary>
        /// The device name of a settings view, a type of its own so that a settings device is
        /// never taken for an online one.
        /// </summary>
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        public class SettingsViewDeviceName : DeviceName
        {
            [JsonConstructor]
            protected SettingsViewDeviceName()
            {
            }

            public SettingsViewDeviceName(string defaultName)
                : base(defaultName)
            {
            }
        }

        [JsonConstructor]
        protected SettingsView()
        {
        }

        public SettingsView(LocalizedString name, ISidDocument sidDocument)
            : base(name, CreateMaps(name, sidDocument))
        {
            foreach (var map in ToolDeviceToSidSpecificationsMaps)
            {
                map.DefaultSidDescriptionToSidDocumentMap.SpecificationChanged += DefaultSpecificationChanged;
            }
        }

        protected SettingsView(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Raised when the settings device's SID specification changes.
        /// </summary>
        [field: NonSerialized]
        public event Action<SettingsView> SpecificationChanged;

        private static ToolDeviceToSidSpecificationsMaps CreateMaps(LocalizedString name, ISidDocument sidDocument)
        {
            var maps = new ToolDeviceToSidSpecificationsMaps();
            maps.Add(new ToolDeviceToSidSpecificationsMap(new SettingsViewDeviceName(name?.DefaultText), sidDocument));
            return maps;
        }

        private void DefaultSpecificationChanged(SidDescriptionToSidDocumentMap map)
        {
            SpecificationChanged?.Invoke(this);
        }

        public override void Dispose()
        {
            foreach (var map in ToolDeviceToSidSpecificationsMaps)
            {
                var defaultMap = map.DefaultSidDescriptionToSidDocumentMap;
                if (defaultMap != null)
                {
                    defaultMap.SpecificationChanged -= DefaultSpecificationChanged;
                }
            }
            base.Dispose();
        }
    }
}
