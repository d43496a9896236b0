using System;
using System.ComponentModel;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A control placed on a page: its bounds and the property the designer selects first.
    /// </summary>
    public interface IControlDescriptor : IToolGraphNode
    {
        SerializablePoint Location { get; set; }

        SerializableSize Size { get; set; }

        string DefaultPropertyName { get; }
    }
}
