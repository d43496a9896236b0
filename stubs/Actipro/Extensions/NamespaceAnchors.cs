// Stand-in for the Actipro WPF controls (not served): 009's DataSeriesTypeDescriptor.cs imports
// ActiproSoftware.Windows.Controls.Grids.PropertyGridControl and SmartTag.xaml.cs imports
// ActiproSoftware.Windows.Controls.PropertyGrid.Editors, and neither uses anything from them; these
// empty internal classes only make the namespaces exist so the usings compile.
namespace ActiproSoftware.Windows.Controls.Grids.PropertyGridControl
{
    internal static class NamespaceAnchor
    {
    }
}

namespace ActiproSoftware.Windows.Controls.PropertyGrid.Editors
{
    internal static class NamespaceAnchor
    {
    }
}
