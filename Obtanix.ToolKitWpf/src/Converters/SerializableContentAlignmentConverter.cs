/*
 * Maps the two axes of a tool's content alignment onto WPF's horizontal and vertical alignment
 * values, one method per axis. Any horizontal value other than Center or Right becomes Left, and
 * any vertical value other than Middle or Bottom becomes Top.
 */
using System.Windows;
using Obtanix.ToolKit.Alignment;

namespace Obtanix.ToolKitWpf.Converters
{
    /// <summary>
    /// A tool's content alignment as WPF places it: left/center/right and top/middle/bottom.
    /// </summary>
    public static class SerializableContentAlignmentConverter
    {
        public static HorizontalAlignment ConvertToHorizontalAlignmentWpf(SerializableContentAlignment alignment)
        {
            switch (alignment.Horizontal)
            {
                case SerializableContentAlignment.HorizontalAlignment.Center:
                    return HorizontalAlignment.Center;
                case SerializableContentAlignment.HorizontalAlignment.Right:
                    return HorizontalAlignment.Right;
                default:
                    return HorizontalAlignment.Left;
            }
        }

        public static VerticalAlignment ConvertToVerticalAlignmentWpf(SerializableContentAlignment alignment)
        {
            switch (alignment.Vertical)
            {
                // WPF names the vertical middle Center.
                case SerializableContentAlignment.VerticalAlignment.Middle:
                    return VerticalAlignment.Center;
                case SerializableContentAlignment.VerticalAlignment.Bottom:
                    return VerticalAlignment.Bottom;
                default:
                    return VerticalAlignment.Top;
            }
        }
    }
}
