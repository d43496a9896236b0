/*
 * Legend grid of plots. It commits row edits when focus leaves a cell for anything other than a
 * text box. It copies the grid's selected rows into the legend view model's SelectedPlots, and can
 * clear the selection on request.
 */
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Controls
{
	/// <summary>
	/// Interaction logic for PlotLegend.xaml
	/// </summary>
	public partial class PlotLegend : UserControl
	{
		public PlotLegend()
		{
			InitializeComponent();
		}

		void DataGridCell_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Moving into a TextBox, such as an editing cell, does not commit, so an edit in
			// progress is kept.
			if (!(e.NewFocus is TextBox))
			{
				CommitPlotLegendEditOperations();
			}
		}

		public void CommitPlotLegendEditOperations()
		{
			this._plotsLegendDataGrid.CommitEdit(DataGridEditingUnit.Row, true);
		}

		/// <summary>
		/// The rows selected are the legend's selected plots.
		/// </summary>
		private void PlotsLegendDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (DataContext is PlotLegendViewModel plotLegendViewModel)
			{
				// A new list is assigned on each change, and rows that are not PlotViewModelBase
				// are skipped.
				plotLegendViewModel.SelectedPlots = _plotsLegendDataGrid.SelectedItems.OfType<PlotViewModelBase>().ToList();
			}
		}

		internal void DeselectAllPlots()
		{
			this._plotsLegendDataGrid.UnselectAll();
		}
	}
}
