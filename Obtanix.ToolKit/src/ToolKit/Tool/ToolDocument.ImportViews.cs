using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Tool
{
    public partial class ToolDocument
    {
        /// <summary>
        /// Moves a view of another tool (one read from its file) into this tool, under a name no
        /// view of its kind has here. An online view takes this tool's devices, as a new online
        /// view does; a settings view keeps its own device.
        /// </summary>
        public void ImportView(ToolDocument sourceDocument, BaseView view)
        {
            sourceDocument.DetachView(view);
            if (view is OnlineView onlineView)
            {
                onlineView.Name = new LocalizedString(GetUniqueViewName(view.ToString(), _onlineViews));
                var maps = onlineView.ToolDeviceToSidSpecificationsMaps;
                foreach (var map in maps.ToList())
                {
                    maps.Remove(map);
                }
                foreach (var map in OnlineDeviceMaps.ToList())
                {
                    maps.Add(new ToolDeviceToSidSpecificationsMap(new DeviceName(map.Name), map.DefaultSidDescriptionToSidDocumentMap?.SidDocument));
                }
                AttachOnlineView(onlineView);
                OnlineViewAdded?.Invoke(onlineView);
                SignalOnlineViewsChanged();
            }
            else if (view is SettingsView settingsView)
            {
                settingsView.Name = new LocalizedString(GetUniqueViewName(view.ToString(), _settingsViews));
                AddSettingsView(settingsView);
            }
        }

        /// <summary>
        /// Takes the view out of this tool without disposing it.
        /// </summary>
        private void DetachView(BaseView view)
        {
            if (view is OnlineView onlineView && _onlineViews.Remove(onlineView))
            {
                if (_currentOnlineView == onlineView)
                {
                    _currentOnlineView = _onlineViews.FirstOrDefault();
                }
            }
            else if (!(view is SettingsView settingsView && _settingsViews.Remove(settingsView)))
            {
                return;
            }
            view.SubGraphChanged -= ViewSubGraphChanged;
        }
    }
}
