/*
 * Contract for data contexts that supply a Windows Forms drag payload.
 */
using System.Windows.Forms;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree.DragDrop
{
  internal interface IDraggableObjectProvider
  {
    DataObject GetDraggableObject();
  }
}
