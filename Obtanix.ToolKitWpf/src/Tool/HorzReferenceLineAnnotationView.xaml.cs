using SciChart.Charting.Visuals.Annotations;
using System.Windows;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for HorzReferenceLineAnnotationView.xaml
    /// </summary>
    public partial class HorzReferenceLineAnnotationView : HorizontalLineAnnotation
    {
        public HorzReferenceLineAnnotationView()
        {
            InitializeComponent();

            // The label size is passed to the view model whenever it changes so line layout can
            // keep room for it.
            _annotationLabel.SizeChanged += _annotationLabel_SizeChanged;
        }

        #region Properties
        private BaseLineAnnotationViewModel ViewModel
        {
            get
            {
                // Expects the data context to be a BaseLineAnnotationViewModel; any other context
                // makes the cast throw.
                return (BaseLineAnnotationViewModel)DataContext;
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Event for when the annotation label changes
        /// </summary>
        /// <param name="sender">The annotation label</param>
        /// <param name="e">The size arguments</param>
        private void _annotationLabel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs on every label resize; the view model ignores sizes equal to the current one.
            ViewModel.MinimumSize = e.NewSize;
        }
        #endregion
    }
}
