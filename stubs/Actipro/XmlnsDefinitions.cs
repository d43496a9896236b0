// Stand-in for the Actipro WPF controls (not served): maps the XAML namespace that 009's
// Settings/GenericSettingsEditorTreeView.xaml imports (xmlns:grids) to the TreeListView stand-in.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/grids", "ActiproSoftware.Windows.Controls.Grids")]
