/*
 * Copies a tool document's file name, name, version and description into strings once, at
 * construction, and keeps an optional list of SID file properties. The list's count and the list
 * itself are exposed.
 */
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
   public class ToolPropertiesViewModel
    {
        private List<SidFileProperties> _sidData;

        public ToolPropertiesViewModel(ToolDocument toolDocument)
        {
            ToolFileName = toolDocument.FileName;
            ToolName = toolDocument.ToolName.ToString();
            Version = toolDocument.Version.ToString();
            Description = toolDocument.Description.ToString();
            // An empty list keeps SidCount at 0 and SIDItems non-null when no SID properties are
            // given.
            _sidData = new List<SidFileProperties>(0);
        }

        public ToolPropertiesViewModel(ToolDocument toolDocument, SidFileProperties[] sidProperties)
        {
            ToolFileName = toolDocument.FileName;
            ToolName = toolDocument.ToolName.ToString();
            Version = toolDocument.Version.ToString();
            Description = toolDocument.Description.ToString();
            // sidProperties must not be null. The list copies the array's elements, so replacing
            // array entries later does not change it.
            _sidData = new List<SidFileProperties>(sidProperties.Length);
            _sidData.AddRange(sidProperties);
        }

        public string ToolFileName { get; private set; }
        public string ToolName { get; private set; }
        public string Version { get; private set; }
        public string Description { get; set; }
        public int SidCount { get { return _sidData.Count; } }
        /// <summary>
        /// Returns the internal list itself, so adding or removing items through it also changes
        /// SidCount.
        /// </summary>
        public List<SidFileProperties> SIDItems { get { return _sidData; } }
    }
}
