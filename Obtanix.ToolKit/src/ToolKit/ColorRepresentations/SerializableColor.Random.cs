using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKit.ColorRepresentations
{
    public partial class SerializableColor
    {
        private static readonly Random RandomSource = new Random();

        /// <summary>
        /// An opaque random colour kept apart from the colours in use. The distance between two
        /// colours is measured in percent of the largest RGB distance; a colour of ratio r must be
        /// at least minimumDifference * r / (largest ratio) percent away. When no candidate
        /// satisfies every colour, the one furthest from them (weighted the same way) is taken.
        /// The result never equals excludedColor.
        /// </summary>
        public static SerializableColor GetRandomColor(IList<ColorRatio> colorRatios, int minimumDifference, SerializableColor excludedColor)
        {
            var ratios = colorRatios ?? new List<ColorRatio>();
            int largestRatio = ratios.Count == 0 ? 1 : Math.Max(1, ratios.Max(ratio => ratio.Ratio));
            SerializableColor best = null;
            double bestScore = double.MinValue;
            lock (RandomSource)
            {
                for (int attempt = 0; attempt < 1000; attempt++)
                {
                    var candidate = new SerializableColor(255, (byte)RandomSource.Next(256), (byte)RandomSource.Next(256), (byte)RandomSource.Next(256));
                    if (candidate.Equals(excludedColor))
                    {
                        continue;
                    }
                    double score = ratios.Count == 0
                        ? double.MaxValue
                        : ratios.Min(ratio => DistancePercent(candidate, ratio.Color) * largestRatio / Math.Max(1, ratio.Ratio));
                    if (score >= minimumDifference)
                    {
                        return candidate;
                    }
                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = candidate;
                    }
                }
            }
            return best ?? new SerializableColor(255, 0, 0, 0);
        }

        private static double DistancePercent(SerializableColor a, SerializableColor b)
        {
            double dr = a.R - b.R;
            double dg = a.G - b.G;
            double db = a.B - b.B;
            return Math.Sqrt(dr * dr + dg * dg + db * db) * 100.0 / Math.Sqrt(3 * 255.0 * 255.0);
        }
    }
}
