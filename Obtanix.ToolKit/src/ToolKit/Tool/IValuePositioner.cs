using System;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A control shown as a row of a parameter group, whose value part the group lines up with the
    /// value parts of the other rows: the group reads where each row would like its value to
    /// start, then sets the leftmost of them on every row.
    /// </summary>
    public interface IValuePositioner
    {
        /// <summary>
        /// Raised when the row's preferred left edge may have changed (its units or items changed
        /// size), so the group lines the rows up again.
        /// </summary>
        event Action ValueAlignmentRequested;

        /// <summary>
        /// The left edge, in pixels from the row's left, at which the row's value would fit.
        /// </summary>
        int PreferredValueComponentLeftEdge { get; }

        /// <summary>
        /// The left edge, in pixels, at which the row shows its value; a negative edge takes the
        /// overflow from the value.
        /// </summary>
        int ValueComponentLeftEdge { set; }
    }
}
