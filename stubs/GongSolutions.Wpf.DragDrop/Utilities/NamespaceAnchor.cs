// Stand-in for GongSolutions.Wpf.DragDrop (not served): 009's Ribbon/TrendingViewModel.cs imports
// GongSolutions.Wpf.DragDrop.Utilities and uses nothing from it; this empty internal class only makes
// the namespace exist so the using compiles.
namespace GongSolutions.Wpf.DragDrop.Utilities
{
    internal static class NamespaceAnchor
    {
    }
}
