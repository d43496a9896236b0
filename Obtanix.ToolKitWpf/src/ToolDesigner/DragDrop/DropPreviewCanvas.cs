/*
 * An empty Canvas subtype with only a default constructor, adding nothing to Canvas.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    internal class DropPreviewCanvas : Canvas
    {
        public DropPreviewCanvas() { }
    }
}
