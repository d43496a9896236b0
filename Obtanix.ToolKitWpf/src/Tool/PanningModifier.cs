/*
 * Pans the chart while the right button is dragged. The direction depends on the key held: Ctrl
 * gives X only, Shift gives Y only, and anything else gives both.
 */
using System.Windows.Input;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace Obtanix.ToolKitWpf.Tool
{
    public class PanningModifier : ZoomPanModifier
    {
        public PanningModifier()
        {
            ExecuteOn = ExecuteOn.MouseRightButton;
            XyDirection = XyDirection.XYDirection;
        }

        /// <summary>
        /// This reads the live right-button state, so a key pressed without a right drag resets to
        /// both directions. Each modifier is compared by equality, so a combined modifier also
        /// falls through to XY.
        /// </summary>
        private void CheckKeyboardModifier(MouseModifier mouseModifier)
        {
            if (Mouse.RightButton == MouseButtonState.Pressed && mouseModifier == MouseModifier.Ctrl)
            {
                XyDirection = XyDirection.XDirection;
            }
            else if (Mouse.RightButton == MouseButtonState.Pressed && mouseModifier == MouseModifier.Shift)
            {
                XyDirection = XyDirection.YDirection;
            }
            else
            {
                XyDirection = XyDirection.XYDirection;
            }
        }

        public override void OnModifierKeyDown(ModifierKeyArgs e)
        {
            // The direction is set before the base handler runs, so the base sees the updated
            // value.
            CheckKeyboardModifier(e.Modifier);

            base.OnModifierKeyDown(e);
        }

        public override void OnModifierKeyUp(ModifierKeyArgs e)
        {
            CheckKeyboardModifier(e.Modifier);

            base.OnModifierKeyUp(e);
        }
    }
}
