using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row of a parameter group (a numeric, string, enumeration, LED, check box or date/time
    /// view) as the component lists offer it: in a new group of its own. The entries marked "No
    /// Grouping" offer the view alone.
    /// </summary>
    internal static class ParameterGroupRow
    {
        public static ParameterGroupDescriptor Of(Node row)
        {
            var group = new ParameterGroupDescriptor();
            group.AddChild(row);
            return group;
        }
    }
}
