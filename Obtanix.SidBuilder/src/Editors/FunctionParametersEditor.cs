/*
 * A modal property-grid editor for a function's parameter dictionary. It looks up the sid and spec
 * documents through the provider and shows FunctionParametersEditorForm, which edits the
 * dictionary in place.
 */
using System;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.Sid;
using Obtanix.SidBuilder.Specification;
using Obtanix.Utility;

namespace Obtanix.SidBuilder.Editors
{
	/// <summary>
	/// Provides an editor for working with the function parameters.
	/// </summary>
    public class FunctionParametersEditor : UITypeEditor
    {
		private IWindowsFormsEditorService _edSvc;
		
		public FunctionParametersEditor() {}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            ISidDocument sidDocument = (ISidDocument)PropertyGridServices.GetService(provider, typeof(ISidDocument));
            SidSpecDocument sidSpecDocument = (SidSpecDocument)PropertyGridServices.GetService(provider, typeof(SidSpecDocument));
            context.GetService(typeof(SidProjectDocument));
			_edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            // ShowDialog blocks until the form closes, and every change is already in the
            // dictionary by then.
            _edSvc.ShowDialog(new FunctionParametersEditorForm((System.Collections.IDictionary)value, sidDocument, sidSpecDocument));
            // The base call returns the same dictionary object, which now carries the edits.
            return base.EditValue (context,provider,value);
        }

        /// <summary>
        /// Modal makes the grid show an ellipsis button that opens the dialog.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
	}
}
