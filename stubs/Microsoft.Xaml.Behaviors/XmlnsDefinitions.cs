// Stand-in for Microsoft.Xaml.Behaviors.Wpf (library not served): maps the XAML namespace that
// 009's Wizard/FileSelectionView.xaml imports (xmlns:i) to this assembly's types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "i")]
