// Stand-in for SciChart (not served): 009's ToolKitApi.cs imports SciChart.Charting.Common.Extensions
// and uses nothing from it; this empty internal class only makes that namespace exist so the using compiles.
namespace SciChart.Charting.Common.Extensions
{
    internal static class NamespaceAnchor
    {
    }
}
