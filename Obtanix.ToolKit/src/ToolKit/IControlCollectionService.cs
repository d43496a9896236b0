using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Service for manipulating control z-order within <see cref="ControlCollection"/>.
    /// </summary>
    public interface IControlCollectionService
    {
        /// <summary>
        /// Sends the control to the back of the z-order.
        /// </summary>
        /// <param name="selection">The control.</param>
        void SendToBack(Control selection);

        /// <summary>
        /// Brings the control to the front of the z-order.
        /// </summary>
        /// <param name="selection">The control.</param>
        void BringToFront(Control selection);

        /// <summary>
        /// Selects, in the given selection service, the control after the selected one in this
        /// collection.
        /// </summary>
        /// <param name="selectionService">The selection service of the design surface.</param>
        void SelectNextControl(ISelectionService selectionService);
    }
}
