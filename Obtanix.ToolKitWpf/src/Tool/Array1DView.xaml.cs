/*
 * A user control that shows a one-dimensional array grid. Once an Array1DViewModel becomes its
 * data context, it copies that view model's margin values onto the root grid and the identifier
 * label, and it passes commits through to the array grid.
 */
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Tool;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for Array1DView.xaml
    /// </summary>
    public partial class Array1DView : UserControl, ITableView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Array1DView()
        {
            InitializeComponent();
            // Margins are read only when the data context changes, so later edits to the view
            // model's margin values do not reach the layout.
            DataContextChanged += new DependencyPropertyChangedEventHandler(Array1DView_DataContextChanged);
        }

        /// <summary>
        /// Commits value for editable array grids.
        /// </summary>
        /// <returns>Commit result</returns>
        public bool CommitChanges()
        {
            return _arrayGrid.CommitChanges();
        }

        #region Private methods

        private Array1DViewModel Array1DViewModel
        {
            get { return DataContext as Array1DViewModel; }
        }

        private void Array1DView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A data context of any other type, or null, leaves the current margins as they are.
            if (Array1DViewModel == null)
            {
                return;
            }

            _rootGrid.Margin = new Thickness(
                Array1DViewModel.MarginLeft, Array1DViewModel.MarginTop,
                Array1DViewModel.MarginRight, Array1DViewModel.MarginBottom);
            _identifierTextBlock.Margin = new Thickness(
                Array1DViewModel.LabelMarginLeft, Array1DViewModel.LabelMarginTop,
                Array1DViewModel.LabelMarginRight, Array1DViewModel.LabelMarginBottom);
        }
        #endregion
    }
}
