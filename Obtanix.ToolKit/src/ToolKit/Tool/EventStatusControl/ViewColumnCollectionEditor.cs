using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool.ListView;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    /// <summary>
    /// Provides an editor for the <see cref="Obtanix.ToolKit.Tool.EventStatusControl.EventStatus"/> control's
    /// collection of <see cref="Obtanix.ToolKit.Tool.ListView.ViewColumn"/>s.
    /// </summary>
    public class ViewColumnCollectionEditor : UITypeEditor
    {
        /// <summary>
        /// View model of the most recent dialog; each edit replaces it.
        /// </summary>
        private ViewColumnCollectionEditorViewModel _viewColumnCollectionEditorViewModel;

        /// <summary>
        /// Provides a visual interface for editing the <see name="Obtanix.ToolKit.Tool.ListView.ViewColumn"/> collection.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            // A null collection comes back unchanged and no dialog opens.
            if (value == null)
            {
                return value;
            }
            // Opened on the control itself, the dialog's owner comes from the control's
            // DesignToolsView service.
            if (context.Instance is EventStatus)
            {
                EventStatus eventStatusControl = (EventStatus)context.Instance;
                _viewColumnCollectionEditorViewModel = new ViewColumnCollectionEditorViewModel(new ViewColumnCollectionEditorView(),
                    (DesignToolsView)eventStatusControl.GetService(typeof(DesignToolsView)),
                    (ViewColumnCollection)value,
                    ((System.Windows.Forms.Control)context.Instance).Site);
            }
            else if (context.Instance is System.ComponentModel.Design.DesignerActionList)
            {
                // SmartTag being used.
                IServiceProvider serviceProvider = (((System.ComponentModel.Design.DesignerActionList)(context.Instance)).Component) as IServiceProvider;
                // Opened through a smart tag, the owner comes from the component's
                // IUserInteraction service instead.
                _viewColumnCollectionEditorViewModel = new ViewColumnCollectionEditorViewModel(new ViewColumnCollectionEditorView(),
                    (IUserInteraction)serviceProvider.GetService(typeof(IUserInteraction)),
                    (ViewColumnCollection)value,
                    ((System.ComponentModel.Design.DesignerActionList)(context.Instance)).Component.Site);
            }
            else
            {
                return value;
            }
            // The same collection reference is always returned, so any change has to be made on it
            // by the view model.
            _viewColumnCollectionEditorViewModel.ShowDialog();
            return value;
        }

        /// <summary>
        /// Sets the styled for edit form.
        /// </summary>
        /// <param name="context">
        /// The <see cref="ITypeDescriptorContext"/> that can be 
        /// used to gain additional context information.
        /// </param>
        /// <returns>
        /// A flag indicating in which styleto show thge value.
        /// </returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid show an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }
    }
}
