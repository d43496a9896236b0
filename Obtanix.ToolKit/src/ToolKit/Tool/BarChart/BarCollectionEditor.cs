using System;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Provides a property editor for the <see cref="Obtanix.ToolKit.Tool.BarChart.BarCollection"/>.
    /// </summary>
    public class BarCollectionEditor : UITypeEditor
    {
        /// <summary>
        /// Used to edit the <see cref="Obtanix.ToolKit.Tool.BarChart.BarCollection"/>.
        /// </summary>
        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            BarCollectionEditorViewModel collectionEditorViewModel = null;
            BarChart barChart = null;

            // On the chart itself the owner comes from DesignToolsView; through a smart tag it
            // comes from the chart's IUserInteraction service.
            if (context.Instance is BarChart)
            {
                barChart = (BarChart)context.Instance;
                // Get the ownering form for the selected control
                DesignToolsView designToolsView = (DesignToolsView)barChart.GetService(typeof(DesignToolsView));

                collectionEditorViewModel = new BarCollectionEditorViewModel(new BarCollectionEditorView(),
                    designToolsView, (ObservableCollection<Bar>)value, barChart.Site);
            }
            else if (context.Instance is System.ComponentModel.Design.DesignerActionList)
            {
                // SmartTag being used
                barChart = (((System.ComponentModel.Design.DesignerActionList)(context.Instance)).Component) as BarChart;
                collectionEditorViewModel = new BarCollectionEditorViewModel(new BarCollectionEditorView(),
                    (IUserInteraction)barChart.GetService(typeof(IUserInteraction)),
                    (ObservableCollection<Bar>)value, barChart.Site);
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
        /// Specifies that the <see cref="BarCollectionEditor"/> be shown 
        /// in a modal style dialog.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid show an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }
    }
}
