/*
 * Property grid editor that edits a list of array element descriptors in place by opening
 * ArrayCreationForm modally. It gets the SID and spec documents through PropertyGridServices and
 * the dialog service from provider. The form is given a single-space name, which makes it lock its
 * name box. Pressing OK makes the form change the given list directly, and that same value object
 * is passed back through the base editor.
 */
namespace Obtanix.SidBuilder.Editors
{
  public class ArrayEditor : System.Drawing.Design.UITypeEditor
  {
    private System.Windows.Forms.Design.IWindowsFormsEditorService _edSvc;

    public override object EditValue(
      System.ComponentModel.ITypeDescriptorContext context,
      System.IServiceProvider provider,
      object value)
    {
      Obtanix.Sid.ISidDocument sidDocument = (Obtanix.Sid.ISidDocument) PropertyGridServices.GetService(provider, typeof(Obtanix.Sid.ISidDocument));
      Obtanix.SidBuilder.Specification.SidSpecDocument sidSpecDocument = (Obtanix.SidBuilder.Specification.SidSpecDocument) PropertyGridServices.GetService(provider, typeof(Obtanix.SidBuilder.Specification.SidSpecDocument));
      context.GetService(typeof (SidProjectDocument));
      this._edSvc = (System.Windows.Forms.Design.IWindowsFormsEditorService) provider.GetService(typeof (System.Windows.Forms.Design.IWindowsFormsEditorService));
      // value must be this list type; the cast throws otherwise.
      System.Collections.Generic.List<Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor> descriptors = (System.Collections.Generic.List<Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor>) value;
      ArrayCreationForm arrayCreationForm = new ArrayCreationForm(" ", descriptors, sidDocument, sidSpecDocument);
      this._edSvc.ShowDialog(arrayCreationForm);
      return base.EditValue(context, provider, value);
    }

    /// <summary>
    /// Modal style gives the grid's property an ellipsis button that calls EditValue.
    /// </summary>
    public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(
      System.ComponentModel.ITypeDescriptorContext context)
    {
      return System.Drawing.Design.UITypeEditorEditStyle.Modal;
    }
  }
}
