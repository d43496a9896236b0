/*
 * Lets a control report whether a system color is chosen, and which one.
 */
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKitWpf.Controls
{
    public interface ISystemColorSelector
    {
        bool IsSystemColorSelected { get; }
        SerializableColor SystemColor { get; }
    }
}
