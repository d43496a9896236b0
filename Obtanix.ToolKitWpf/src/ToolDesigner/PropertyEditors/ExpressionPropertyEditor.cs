/*
 * Opens an expression builder dialog for an ExpressionEvaluator property on a Plot. The button
 * command gets the data log sources and the user interaction service from the plot's expression
 * service provider, builds the builder view model over the current evaluator, shows it and
 * disposes it afterwards. The dialog result is not checked, and this editor assigns nothing back
 * to the property.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.Calculations;
using ActiproSoftware.Windows.Input;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class ExpressionPropertyEditor : DialogPropertyEditor
    {
        private ExpressionBuilderViewModel _expressionBuilderViewModel;

        #region Constructor

        public ExpressionPropertyEditor()
        {
            InitializeDialog();
        }
        #endregion

        #region Base Class Overrides

        /// <summary>
        /// The editor is read-only whenever the target is an array, which is what a multi-selection
        /// yields. This means expressions can be edited only for a single plot.
        /// </summary>
        protected override bool? GetIsReadOnly(IPropertyModel propertyModel)
        {
            return propertyModel.Target.GetType().IsArray;
        }

        private void InitializeDialog()
        {
            ButtonCommand = new DelegateCommand<object>(p =>
            {
                try
                {
                    IPropertyModel pm = p as IPropertyModel;
                    if (pm != null)
                    {
                        // Targets that are not a Plot and values that are not an
                        // ExpressionEvaluator are ignored without a message.
                        Plot plot = pm.Target as Plot;
                        if (plot != null)
                        {
                            ExpressionEvaluator value = pm.Value as ExpressionEvaluator;
                            if (value != null)
                            {
                                ICollection<DataLogSource> collection = plot.ExpressionServiceProvider.GetService(typeof(ICollection<DataLogSource>)) as ICollection<DataLogSource>;
                                IUserInteraction userInteraction = plot.ExpressionServiceProvider.GetService(typeof(IUserInteraction)) as IUserInteraction;

                                // Telemetry is passed from the same user interaction service that
                                // later shows the dialog.
                                _expressionBuilderViewModel = new ExpressionBuilderViewModel(value, collection, userInteraction.Telemetry);

                                userInteraction.ShowDialog(_expressionBuilderViewModel);

                                _expressionBuilderViewModel.Dispose();
                                _expressionBuilderViewModel = null;

                                collection = null;
                                userInteraction = null;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the service lookups or the dialog are reported to the user
                    // instead of being thrown.
                    ShowErrorMessage(ex);
                }

            });
        }

        #endregion
    }
}
