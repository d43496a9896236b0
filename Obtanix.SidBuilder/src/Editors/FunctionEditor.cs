/*
 * A property-grid type editor that edits a SpecItemDescriptor value in FunctionEditorForm.
 * EditValue fetches the SID document and the specification document through PropertyGridServices,
 * then shows the form through the Windows Forms editor service. It returns the form's
 * ParameterDescriptor when the dialog ends with OK, and otherwise the value it was given.
 */
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification.Descriptors;
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace Obtanix.SidBuilder.Editors
{
    public class FunctionEditor : System.Drawing.Design.UITypeEditor
    {
        /// <summary>
        /// Reassigned on every EditValue call from the provider the grid passes in.
        /// </summary>
        private IWindowsFormsEditorService _edSvc;


        public FunctionEditor()
        {
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            Obtanix.Sid.ISidDocument document = (Obtanix.Sid.ISidDocument)PropertyGridServices.GetService(provider, typeof(Obtanix.Sid.ISidDocument));
            Obtanix.SidBuilder.Specification.SidSpecDocument specDocument = (Obtanix.SidBuilder.Specification.SidSpecDocument)PropertyGridServices.GetService(provider, typeof(Obtanix.SidBuilder.Specification.SidSpecDocument));

            _edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            FunctionEditorForm editorForm = new FunctionEditorForm((SpecItemDescriptor)value, document, specDocument);
            // Shown modally through the editor service. The form's ParameterDescriptor becomes the
            // new value when the dialog is confirmed with OK.
            if (_edSvc.ShowDialog(editorForm) == DialogResult.OK)
                value = editorForm.ParameterDescriptor;

            return base.EditValue(context, provider, value);
        }


        /// <summary>
        /// Modal style makes the property grid show an ellipsis button that calls EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
