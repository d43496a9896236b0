/*
 * Pairs a tool graph node with the search info used to locate it and the key of the image shown
 * for it. All three values are set once in the constructor and are read-only afterwards.
 */
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class ValidationEntry
    {
        public ValidationEntry(IToolGraphNode toolGraphNode, ToolGraphNodeSearchInfo nodeSearchInfo, string imageResourceKey)
        {
            ToolGraphNode = toolGraphNode;
            NodeSearchInfo = nodeSearchInfo;
            ImageResourceKey = imageResourceKey;
        }
        public IToolGraphNode ToolGraphNode { get; }
        public ToolGraphNodeSearchInfo NodeSearchInfo { get; }
        public string ImageResourceKey { get; }
    }
}
