/*
 * A SciChart vertical line annotation that reports its label's size: each SizeChanged of
 * _annotationLabel writes the new size into the view model's MinimumSize.
 */
using System.Windows;
using SciChart.Charting.Visuals.Annotations;

namespace Obtanix.ToolKitWpf.Tool
{
	/// <summary>
	/// Interaction logic for VertReferenceLineAnnotationView.xaml
	/// </summary>
	public partial class VertReferenceLineAnnotationView : VerticalLineAnnotation
	{
		public VertReferenceLineAnnotationView()
		{
			InitializeComponent();
			_annotationLabel.SizeChanged += _annotationLabel_SizeChanged;
		}
		#region properties
		private BaseLineAnnotationViewModel ViewModel
		{
			get
			{
				// This is a direct cast, so DataContext must be a BaseLineAnnotationViewModel
				// whenever the label resizes.
				return (BaseLineAnnotationViewModel)DataContext;
			}
		}
		#endregion

		#region event handlers
		private void _annotationLabel_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			ViewModel.MinimumSize = e.NewSize;
		}
		#endregion
	}
}
