// Stand-in for SciChart.Core.Utility.Mouse (not served): the mouse and key arguments that a chart
// surface hands to its modifiers (009's zoom, pan, drag and edit modifiers read and adjust them).
using System.Windows;
using System.Windows.Input;

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseModifier
    {
        None,
        Shift,
        Ctrl,
        Alt
    }

    public enum MouseButtons
    {
        None,
        Left
    }

    public class ModifierMouseArgs
    {
        public Point MousePoint { get; set; }

        public MouseButtons MouseButtons { get; set; }

        public MouseModifier Modifier { get; set; }

        public bool Handled { get; set; }
    }

    public class ModifierKeyArgs
    {
        public Key Key { get; set; }

        public MouseModifier Modifier { get; set; }

        public bool Handled { get; set; }
    }
}
