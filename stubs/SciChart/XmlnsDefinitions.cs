// Stand-in for SciChart WPF (not served): maps the XAML namespaces that 009's chart views import
// (xmlns:s, xmlns:s3D) to the stand-in types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Annotations")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart3D", "SciChart.Charting3D")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart3D", "SciChart.Charting3D.Axis")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart3D", "SciChart.Charting3D.Modifiers")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart3D", "SciChart.Charting3D.RenderableSeries")]
