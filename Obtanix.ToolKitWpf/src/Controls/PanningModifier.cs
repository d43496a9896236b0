/*
 * Pans with the right mouse button on both axes. Holding Shift limits panning to the horizontal
 * axis and Ctrl to the vertical one. The direction is re-evaluated at every key event from the
 * live right-button state.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
	public class PanningModifier : ZoomPanModifier
	{
		public PanningModifier()
			: base()
		{
			ExecuteOn = ExecuteOn.MouseRightButton;
			XyDirection = XyDirection.XYDirection;
		}

		private void CheckKeyboardModifier(MouseModifier mouseModifier)
		{
			// Outside a right-button drag, or with any other key, the direction falls back to both
			// axes.
			if (Mouse.RightButton == MouseButtonState.Pressed && mouseModifier == MouseModifier.Shift)
			{
				XyDirection = XyDirection.XDirection;
			}
			else if (Mouse.RightButton == MouseButtonState.Pressed && mouseModifier == MouseModifier.Ctrl)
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
			this.CheckKeyboardModifier(e.Modifier);

			base.OnModifierKeyDown(e);
		}

		public override void OnModifierKeyUp(ModifierKeyArgs e)
		{
			this.CheckKeyboardModifier(e.Modifier);

			base.OnModifierKeyDown(e);
		}
	}
}
