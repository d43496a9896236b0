/*
 * Converts a WPF double-precision point into an integer System.Drawing point.
 */
using System;
using System.Windows;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    class PointAdapter
    {
        public static System.Drawing.Point Point(Point point)
        {
            // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4; values
            // outside the Int32 range throw OverflowException.
            return new System.Drawing.Point(Convert.ToInt32(point.X), Convert.ToInt32(point.Y));
        }
    }
}
