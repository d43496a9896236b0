/*
 * Property grid editor for a DataTypeProperty that opens DataTypeDescriptorEditorForm modally on
 * the value's data type descriptor and the spec document. When the dialog closes, the original
 * value is returned if the form's Descriptor equals the old one by ==. Otherwise a new
 * DataTypeProperty wrapping the form's Descriptor is returned, so the grid receives a different
 * object.
 */
namespace Obtanix.SidBuilder.Editors
{
  public class DataTypeDescriptorEditor : System.Drawing.Design.UITypeEditor
  {
    private System.Windows.Forms.Design.IWindowsFormsEditorService _edSvc;

    public override object EditValue(
      System.ComponentModel.ITypeDescriptorContext context,
      System.IServiceProvider provider,
      object value)
    {
      Obtanix.SidBuilder.Specification.SidSpecDocument service = (Obtanix.SidBuilder.Specification.SidSpecDocument) PropertyGridServices.GetService(provider, typeof(Obtanix.SidBuilder.Specification.SidSpecDocument));
      this._edSvc = (System.Windows.Forms.Design.IWindowsFormsEditorService) provider.GetService(typeof (System.Windows.Forms.Design.IWindowsFormsEditorService));
      // The using block disposes the form only after its Descriptor has been read in the return
      // expression.
      using (DataTypeDescriptorEditorForm editorForm = new DataTypeDescriptorEditorForm(((Obtanix.SidBuilder.Specification.Descriptors.SpecItemDescriptor.DataTypeProperty) value).DataTypeDescriptor, service))
      {
        this._edSvc.ShowDialog(editorForm);
        return ((Obtanix.SidBuilder.Specification.Descriptors.SpecItemDescriptor.DataTypeProperty) value).Descriptor == editorForm.Descriptor ? base.EditValue(context, provider, value) : base.EditValue(context, provider, new Obtanix.SidBuilder.Specification.Descriptors.SpecItemDescriptor.DataTypeProperty(editorForm.Descriptor));
      }
    }

    /// <summary>
    /// Modal style gives the grid's property an ellipsis button that opens the dialog.
    /// </summary>
    public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(
      System.ComponentModel.ITypeDescriptorContext context)
    {
      return System.Drawing.Design.UITypeEditorEditStyle.Modal;
    }
  }
}
