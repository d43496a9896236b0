/*
 * Code-behind for the two-grid lookup table view. Whenever a non-null DataContext is assigned, it
 * copies margins from the LookupTable2DViewModel onto the root grid, the two identifier labels and
 * the two array grids. It commits both grids for ITableView and reports its Tag as the only
 * selected node. Dispose clears the SelectedNodesChanged subscribers and detaches the DataContext
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
	/// <summary>
	/// Interaction logic for LookupTable2DView.xaml
	/// </summary>
	public partial class LookupTable2DView : ITableView, IRunModeSelectable, IDisposable
	{
		#region Construction / Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="LookupTable2DView"/> class.
		/// </summary>
		public LookupTable2DView()
		{
			InitializeComponent();
			DataContextChanged += LookupTable2DView_DataContextChanged;
		}

	    public void Dispose()
	    {
	        SelectedNodesChanged = null;
	        DataContextChanged -= LookupTable2DView_DataContextChanged;
	    }

	    #endregion

		#region Properties

		/// <summary>
		/// A direct cast, so a DataContext of any other type throws. It is read only after the null
		/// check in the handler.
		/// </summary>
		private LookupTable2DViewModel LookupTable2DViewModel => (LookupTable2DViewModel)DataContext;

	    #endregion

        #region Interface Implementations

        #region Implementation of ITableView

	    public bool CommitChanges()
	    {
	        // The && short-circuits, so the output grid is not committed when the index grid's
	        // commit fails.
	        return _indexArrayGrid.CommitChanges() && _outputArrayGrid.CommitChanges();
	    }
	    #endregion

        #region Implementation of IRunModeSelectable

        public IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e)
		{
			// Tag must hold a Node, otherwise the cast throws.
			return new[] { (Node)Tag };
		}

		public event Action<IEnumerable<Node>> SelectedNodesChanged;

		#endregion

		#endregion

		private void LookupTable2DView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
            if (DataContext == null)
            {
                return;
            }
            // Margins are copied once per DataContext change. Later changes to these view-model
            // values are not applied until the DataContext changes again.
            _rootGrid.Margin = new Thickness(LookupTable2DViewModel.MarginLeft, LookupTable2DViewModel.MarginTop, LookupTable2DViewModel.MarginRight, LookupTable2DViewModel.MarginBottom);
		    _indexIdentifierTextBlock.Margin = new Thickness(LookupTable2DViewModel.LabelMarginLeft, LookupTable2DViewModel.LabelMarginTop, LookupTable2DViewModel.LabelMarginRight, LookupTable2DViewModel.LabelMarginBottom);
		    _outputIdentifierTextBlock.Margin = new Thickness(LookupTable2DViewModel.LabelMarginLeft, LookupTable2DViewModel.LabelMarginTop, LookupTable2DViewModel.LabelMarginRight, LookupTable2DViewModel.LabelMarginBottom);
		    // The index grid gets only a right margin, while the output grid also takes its own
		    // left margin and a shared top and bottom margin.
		    _indexArrayGrid.Margin = new Thickness(0, 0, LookupTable2DViewModel.ArrayGridRightMargin, 0);
            _outputArrayGrid.Margin = new Thickness(LookupTable2DViewModel.OutputArrayGridLeftMargin, LookupTable2DViewModel.OutputArrayGridTopBottomMargin, LookupTable2DViewModel.ArrayGridRightMargin, LookupTable2DViewModel.OutputArrayGridTopBottomMargin);
		}
	}
}
