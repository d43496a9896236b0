/*
 * A SciChart custom annotation whose look is defined in XAML; StatusImageAnnotationViewModel names
 * it as its view type.
 */
using Obtanix.ToolKitWpf.Controls;
using SciChart.Charting.Visuals.Annotations;

namespace Obtanix.ToolKitWpf.Tool
{
	/// <summary>
	/// Interaction logic for StatusImageAnnotationView.xaml
	/// </summary>
	public partial class StatusImageAnnotationView : CustomAnnotation
	{
		public StatusImageAnnotationView()
		{
			InitializeComponent();
		}
	}
}
