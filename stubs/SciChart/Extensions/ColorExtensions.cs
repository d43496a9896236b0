// Stand-in for SciChart.Charting3D.Extensions (not served): the colour extension 009's
// ColorToSerializableColorConverter and XYChartChildCollectionTreeNode call to pack a WPF colour.
using System.Windows.Media;

namespace SciChart.Charting3D.Extensions
{
    public static class ColorExtensions
    {
        /// <summary>The colour as one 32-bit ARGB value (alpha in the top byte).</summary>
        public static int ToArgb(this Color color)
        {
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }
    }
}
