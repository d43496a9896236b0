/*
 * Property-grid editor that opens the expression builder as a dialog for a Plot's
 * ExpressionEvaluator value. Its button command fetches the data log sources and the user
 * interaction service from the plot's service provider, builds an ExpressionBuilderViewModel and
 * shows it. After ShowDialog it disposes the view model and clears the field; any exception is
 * shown through ShowErrorMessage.
 */
using System;
using System.Collections.Generic;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using Obtanix.ToolKit.Tool.Trending.Calculations;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool.TrendChart
{
    public class ExpressionPropertyEditor : DialogPropertyEditor
    {
        private ExpressionBuilderViewModel _expressionBuilderViewModel;

        public ExpressionPropertyEditor()
        {
            InitializeDialog();
        }

        /// <summary>
        /// Editing is blocked when the grid's target object is an array, and allowed for any other
        /// target.
        /// </summary>
        protected override bool? GetIsReadOnly(IPropertyModel propertyModel)
        {
            return propertyModel.Target.GetType().IsArray;
        }

        private void InitializeDialog()
        {
            this.ButtonCommand = new ActiproSoftware.Windows.Input.DelegateCommand<object>(
                (p) =>
                {
                    try
                    {
                        IPropertyModel model = p as IPropertyModel;
                        if (model != null)
                        {
                            Plot plot = model.Target as Plot;
                            ExpressionEvaluator evaluator = model.Value as ExpressionEvaluator;
                            // Clicks on any other target or value type do nothing.
                            if (plot != null && evaluator != null)
                            {
                                // If the provider does not offer this service, the as-cast yields
                                // null, and that null is passed on to the view model.
                                ICollection<DataLogSource> dataLogSources = plot.ExpressionServiceProvider.GetService(typeof(ICollection<DataLogSource>)) as ICollection<DataLogSource>;
                                IUserInteraction userInteraction = plot.ExpressionServiceProvider.GetService(typeof(IUserInteraction)) as IUserInteraction;

                                _expressionBuilderViewModel = new ExpressionBuilderViewModel(evaluator, dataLogSources, userInteraction.Telemetry);
                                userInteraction.ShowDialog(_expressionBuilderViewModel);
                                // Disposal follows the ShowDialog call, so the view model is
                                // released once that call returns. Clearing the field leaves no
                                // disposed instance reachable.
                                _expressionBuilderViewModel.Dispose();
                                _expressionBuilderViewModel = null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ShowErrorMessage(e);
                    }
                });
        }
    }
}
