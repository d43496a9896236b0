using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public partial class ToolDocument
    {
        public event Action<OfflineEditorButtonDescriptor> OfflineEditorButtonAdded;

        public event Action<OfflineEditorButtonDescriptor> OfflineEditorButtonRemoved;

        /// <summary>
        /// The online views, then the settings views.
        /// </summary>
        public IEnumerable<BaseView> AllViews => _onlineViews.Cast<BaseView>().Concat(_settingsViews);

        /// <summary>
        /// The devices of every view of the tool.
        /// </summary>
        public IEnumerable<ToolDeviceToSidSpecificationsMap> ToolDeviceToSidSpecificationsMaps => AllViews.SelectMany(view => view.ToolDeviceToSidSpecificationsMaps);

        /// <summary>
        /// An offline editor button put on or taken off a page of any view.
        /// </summary>
        private void SignalOfflineEditorButtonChanged(IToolGraphNode node, NodeChangeType changeType)
        {
            if (node is OfflineEditorButtonDescriptor button)
            {
                if (changeType == NodeChangeType.Added)
                {
                    OfflineEditorButtonAdded?.Invoke(button);
                }
                else if (changeType == NodeChangeType.Removed)
                {
                    OfflineEditorButtonRemoved?.Invoke(button);
                }
            }
        }
    }
}
