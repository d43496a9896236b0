/*
 * Rotates the parent 3D surface's camera from the arrow keys: Up and Down change orbital pitch,
 * Left and Right change orbital yaw, each press moving by a fine step when Ctrl is held and a
 * coarse step otherwise. Both step sizes are dependency properties, so each instance can set or
 * bind them.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting3D.Modifiers;
using SciChart.Core.Utility.Mouse;
using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Tool
{
    public class KeyboardOrbitModifier3D : OrbitModifier3D
    {
        /// <summary>
        /// Coarse step per key press, 10 by default.
        /// </summary>
        public static readonly DependencyProperty CoarseIncrementAngleProperty =
            DependencyProperty.Register("CoarseIncrementAngle", typeof(float), typeof(KeyboardOrbitModifier3D), new PropertyMetadata(10f));

        public float CoarseIncrementAngle
        {
            get { return (float)GetValue(CoarseIncrementAngleProperty); }
            set { SetValue(CoarseIncrementAngleProperty, value); }
        }

        /// <summary>
        /// Fine step per key press, 1 by default.
        /// </summary>
        public static readonly DependencyProperty FineIncrementAngleProperty =
            DependencyProperty.Register("FineIncrementAngle", typeof(float), typeof(KeyboardOrbitModifier3D), new PropertyMetadata((float)1));

        public float FineIncrementAngle
        {
            get { return (float)GetValue(FineIncrementAngleProperty); }
            set { SetValue(FineIncrementAngleProperty, value); }
        }

        /// <summary>
        /// Called when a parent <see cref="ModifierGroup"/> has received key down event
        /// </summary>
        /// <param name="e"></param>
        public override void OnModifierKeyDown(ModifierKeyArgs e)
        {
            base.OnModifierKeyDown(e);            

            var camera = ParentSurface?.Camera;

            // Without a surface or camera, the key gets only the base orbit behaviour.
            if (camera == null)
            {
                return;
            }

            // Camera updates are held while the angle changes and resume when the block disposes.
            using (camera.SuspendUpdates())
            {
                // The check is for exact equality, so only Ctrl on its own selects the fine step.
                // With the defaults, Ctrl+Up lowers the pitch by 1 and a plain Up lowers it by 10.
                float increment = e.Modifier == MouseModifier.Ctrl ? FineIncrementAngle : CoarseIncrementAngle;

                // Orbit pitch - Up/Down keys
                if (e.Key == Key.Up)
                {
                    // Only the four arrow keys are marked handled; other keys pass on to later
                    // handlers.
                    e.Handled = true;
                    camera.OrbitalPitch -= increment;
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    camera.OrbitalPitch += increment;
                }
                // Orbit yaw - Left/Right keys
                else if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    camera.OrbitalYaw += increment;
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    camera.OrbitalYaw -= increment;
                }
            }
        }
    }
}
