/*
 * Picks a color for a new plot by walking the fixed pen palette in order and returning the first
 * entry that no existing plot uses. When every palette color is taken, it asks
 * SerializableColor.GetRandomColor for a color, passing weighted ratios built from the background,
 * grid line and plot colors. A single shared instance is created on first access.
 */
using System;
using System.Collections.Generic;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Generates Plot colors
    /// </summary>
    public class PlotColorGenerator
    {
        private static PlotColorGenerator _singleton;

        #region Default colors
        private SerializableColor DefaultBackgroundColor = new SerializableColor(4280032286);
        private SerializableColor DefaultGridLineColor = new SerializableColor(4281480505);
        #endregion


        private PlotColorGenerator()
        {

        }

        public static PlotColorGenerator Singleton
        {
            get
            {
                // The instance is created on first access and reused afterwards.
                if (_singleton == null)
                {
                    _singleton = new PlotColorGenerator();

                }
                return _singleton;
            }
        }

        #region Color Generation

        public static uint[] PenColors = new uint[] 
        {0xffff0000,0xff00ff00,0xff0080ff,0xffffff00,
        0xffca1f7b,0xffff7f00,0xff00b7eb,0xffbfff00,
        0xffffc0cb,0xff87cefa,0xff8b008b,0xff800000,
        0xffb8860b,0xffff8c69, 0xffffffff, 0xff008b8b};


        public SerializableColor GetNextColor(IEnumerable<Plot> existingPlots)
        {
            // Palette order sets preference: if plots already use the first two entries,
            // 0xff0080ff is returned.
            foreach (uint PenColor in PenColors)
            {
                bool ColorMatch = false;
                SerializableColor candidateColor = new SerializableColor(PenColor);
                foreach (Plot plt in existingPlots)
                {
                    if (plt.Color.Equals(candidateColor))
                    {
                        ColorMatch = true;
                        break;
                    }
                }
                if (!ColorMatch)
                {
                    return candidateColor;
                }
            }
            // Reached only when all 16 palette colors are in use, or at once if the palette were
            // emptied.
            return SerializableColor.GetRandomColor(GetColorRatios(existingPlots), 75, new SerializableColor(0));
        }
        private List<ColorRatio> GetColorRatios(IEnumerable<Plot> existingPlots)
        {
            List<ColorRatio> ExistingColors = new List<ColorRatio>();

            ExistingColors.Add(new ColorRatio(DefaultBackgroundColor, 4));
            ExistingColors.Add(new ColorRatio(DefaultGridLineColor, 1));

            foreach (Plot plt in existingPlots)
            {
                ExistingColors.Add(new ColorRatio(plt.Color, 2));
            }
            return ExistingColors;
        }

        #endregion
    }
}
