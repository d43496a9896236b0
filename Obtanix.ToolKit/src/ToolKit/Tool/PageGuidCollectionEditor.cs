using System;
using System.Linq;
using Obtanix.Localize;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.NativeWin32;
using Obtanix.Sid.Descriptors;
using System.Drawing.Design;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Custom UI for selecting pages. Used by the multi-select page property in IoC Toolkit. 
    /// Allows the user to add, remove, or reorder pages from a tool as a collection of Guids.
    /// </summary>
    public class PageGuidCollectionEditor : UITypeEditor
    {
        #region UITypeEditor Members

        /// <summary>
        /// Edits value and returns the new value.
        /// </summary>
        /// <param name="context">Type Descriptor Context.</param>
        /// <param name="provider">Service provider.</param>
        /// <param name="value">The parameter value we are changing.</param>
        /// <returns>If OK was pressed: the new value of the parameter. Else: the original value of the parameter.</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            //Get the tool document from the provider
            IToolDocumentProvider toolDocProvider = (IToolDocumentProvider)provider.GetService(typeof(IToolDocumentProvider));

            //Setup the dialog
            PageGuidCollectionEditorView pgv = new PageGuidCollectionEditorView();
            // value must be a Guid array, or null if the view model allows it; a value of another
            // type fails this cast. The provider must supply IToolDocumentProvider, or this line
            // throws.
            PageGuidCollectionEditorViewModel pvm = new PageGuidCollectionEditorViewModel((Guid[])value, toolDocProvider.ToolDocument);
            pgv.DataContext = pvm;

            //show as Modal
            var wih = new System.Windows.Interop.WindowInteropHelper(pgv);
            // ShowDialog returns null or false for a closed or cancelled dialog; both keep the
            // original value.
            bool? result = pgv.ShowDialog();
            if (result.HasValue && result.Value)
                return pvm.Guids;
            else
                return value;
        }

        /// <summary>
        /// Return the method used to show the editor.
        /// </summary>
        /// <param name="context">context used when deciding to edit the value.</param>
        /// <returns>Modal</returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid show an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        #endregion
    }
}
