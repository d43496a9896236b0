using System;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKit.Tool.Trending
{
	/// <summary>
	/// Provides a property editor for the <see cref="Obtanix.ToolKit.Tool.Trending.PlotCollection"/>.
	/// </summary>
	public class PlotCollectionEditor : UITypeEditor
	{
		/// <summary>
		/// Used to edit the <see cref="Obtanix.ToolKit.Tool.Trending.TrendChart"/>.
		/// </summary>
		public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
		{
            PlotCollectionEditorViewModel collectionEditorViewModel = null;
            TrendChart trendChart = null;

            // On the chart itself the owner comes from DesignToolsView; through a smart tag it
            // comes from the chart's IUserInteraction service.
            if (context.Instance is TrendChart)
            {
                 trendChart = (TrendChart)context.Instance;
				// Get the ownering form for the selected control
				DesignToolsView designToolsView = (DesignToolsView)trendChart.GetService(typeof(DesignToolsView));

				collectionEditorViewModel = new PlotCollectionEditorViewModel(new PlotCollectionEditorView(),
					designToolsView, (ObservableCollection<Plot>)value, trendChart.Site);
            }
            else if (context.Instance is System.ComponentModel.Design.DesignerActionList)
            {
				// SmartTag being used
				trendChart = (((System.ComponentModel.Design.DesignerActionList)(context.Instance)).Component) as TrendChart;
				collectionEditorViewModel = new PlotCollectionEditorViewModel(new PlotCollectionEditorView(),
					(IUserInteraction)trendChart.GetService(typeof(IUserInteraction)),
					(ObservableCollection<Plot>)value, trendChart.Site);
            }
            else
            {
                return value;
            }

            // Both paths hand over the same collection, and that reference is returned once the
            // dialog closes.
            collectionEditorViewModel.ShowDialog();

			return value;
		}

		/// <summary>
		/// Specifies that the <see cref="Obtanix.ToolKit.Tool.Trending.PlotCollectionEditor"/> be shown in a 
		/// modal style dialog.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal makes the property grid show an ellipsis button that calls EditValue.
			return UITypeEditorEditStyle.Modal;
		}
	}
}
