using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class DataLogView : CustomWindow
    {
        #region Constructors

        public DataLogView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on Loaded, when the ribbon's template children exist.
        /// </summary>
        private void Ribbon_Loaded(object sender, RoutedEventArgs e)
        {
            // Does nothing if the ribbon's first visual child is not a Grid.
            if (VisualTreeHelper.GetChild(sender as DependencyObject, 0) is Grid ribbonGrid)
            {
                // Collapses the top row of that grid to zero height.
                ribbonGrid.RowDefinitions[0].Height = new GridLength(0);
            }
        }

        #endregion
    }
}
