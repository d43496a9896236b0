/*
 * Opens a modal dialog in the designer for editing a bar chart's threshold collection. It is
 * reached either from the property grid, where the instance is the chart, or from a smart tag,
 * where it is a DesignerActionList. EditValue builds a view model from a new view, a service from
 * the owning control, the collection, the edited property's name and the control's site. It then
 * shows the dialog and returns the same collection it was given.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;
using System.Windows.Forms;
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Provides an editor for the <see cref="Obtanix.ToolKit.Tool.BarChart.Threshold"/>
    /// collection on the <see cref="Obtanix.ToolKit.Tool.BarChart.BarChart"/>.
    /// </summary>
    internal class ThresholdCollectionEditor : UITypeEditor
    {
        #region Fields
        private ThresholdCollectionEditorViewModel _thresholdCollectionEditorViewModel;
        #endregion

        #region Properties
        public static Threshold.ThresholdDisplayType ThresholdDisplayType { get; set; }
        #endregion

        #region Methods
        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            // A null collection has nothing to edit, so it is returned unchanged and no dialog
            // opens.
            if (value == null)
            {
                return value;
            }
            if (context.Instance is BarChart)
            {
                // The property-grid path passes the DesignToolsView service; the smart tag path
                // below passes IUserInteraction instead.
                _thresholdCollectionEditorViewModel = new ThresholdCollectionEditorViewModel(new ThresholdCollectionEditorView(),
                    (DesignToolsView)getOwnerServiceProvider(context).GetService(typeof(DesignToolsView)),
                    (ObservableCollection<Threshold>)value, context.PropertyDescriptor.Name,
                    getSiteFromContext(context));
            }
            else if (context.Instance is System.ComponentModel.Design.DesignerActionList)
            {
                // SmartTag being used.
                _thresholdCollectionEditorViewModel = new ThresholdCollectionEditorViewModel(new ThresholdCollectionEditorView(),
                    (IUserInteraction)getOwnerServiceProvider(context).GetService(typeof(IUserInteraction)),
                    (ObservableCollection<Threshold>)value, context.PropertyDescriptor.Name, getSiteFromContext(context));
            }
            else
            {
                // Any other kind of context instance is left unedited.
                return value;
            }
            _thresholdCollectionEditorViewModel.ShowDialog();
            // The original reference is returned, so the dialog's changes must land in this same
            // collection.
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        private ISite getSiteFromContext(ITypeDescriptorContext context)
        {
            return getOwnerControl(context).Site;
        }

        private IServiceProvider getOwnerServiceProvider(ITypeDescriptorContext context)
        {
            return getOwnerControl(context) as IServiceProvider;
        }

        /// <summary>
        /// Gets the control behind the context: either the instance itself, or the component a
        /// smart tag action list is attached to. Returns null otherwise.
        /// </summary>
        private Control getOwnerControl(ITypeDescriptorContext context)
        {
            if (context.Instance is Control)
            {
                return (Control)context.Instance;
            }
            else if (context.Instance is System.ComponentModel.Design.DesignerActionList)
            {
                return (((System.ComponentModel.Design.DesignerActionList)(context.Instance)).Component) as Control;
            }
            return null;
        }
        #endregion
    }
}
