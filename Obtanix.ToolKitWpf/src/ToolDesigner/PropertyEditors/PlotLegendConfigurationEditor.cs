/*
 * A dialog property editor for a trend chart's plot legend that shows a read-only text box with a
 * separate button. The button command takes the property model, finds the design tools view model
 * through the chart's services and shows the legend editing dialog through it. Deep copies taken
 * before and after the dialog are then recorded on the chart as one change operation.
 * Multi-selection models are skipped, and any exception is reported with ShowErrorMessage instead
 * of propagating.
 */
using System;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Input;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class PlotLegendConfigurationEditor : DialogPropertyEditor
    {
        public PlotLegendConfigurationEditor()
        {
            InitializeDialog();
            Behavior = ExtendedStringPropertyEditorBehavior.ReadOnlyTextBoxWithSeparateButton;
        }

        private void InitializeDialog()
        {
            // The command parameter is expected to be the IPropertyModel being edited.
            ButtonCommand = new DelegateCommand<object>(p =>
            {
                try
                {
                    IPropertyModel propertyModel = (IPropertyModel)p;

                    // A merged model stands for several selected targets, so the button does
                    // nothing in that case.
                    if (propertyModel != null && !(propertyModel is MergedPropertyModel))
                    {
                        TrendChartDescriptor trendChart = (TrendChartDescriptor)propertyModel.Target;
                        DesignToolsViewModel designTools = (DesignToolsViewModel)((DesignToolsView)(trendChart.GetService(typeof(DesignToolsView)))).DataContext;
                        // The snapshot is taken before the dialog so the before value stays
                        // separate from anything the dialog changes on the chart.
                        PlotLegendConfiguration beforeEditing = trendChart.PlotLegendConfiguration.DeepCopy();
                        // The view model is disposed only after the edited configuration has been
                        // copied out of it.
                        using (PlotLegendConfigurationPropertyEditorViewModel vm = new PlotLegendConfigurationPropertyEditorViewModel(trendChart))
                        {
                            designTools.UserInteraction.ShowDialog(vm);
                            PlotLegendConfiguration afterEditing = vm.TrendChartLegendViewModel.PlotLegendConfiguration.DeepCopy();

                            // This runs after every dialog, whatever its outcome, with both
                            // snapshots.
                            trendChart.AddPlotLegendConfigurationChangeOperation(beforeEditing, afterEditing);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(ex);
                }
            });
        }
    }
}
