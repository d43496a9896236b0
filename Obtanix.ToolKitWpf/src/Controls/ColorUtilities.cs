/*
 * Converts between RGB and HSV, with hue in degrees and saturation and value as 0–1 fractions, and
 * builds a list of fully saturated hues. ConvertRgbToHsv takes 0–255 channels, and ConvertHsvToRgb
 * turns an HSV triple back into an opaque Color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Controls
{
    struct HsvColor
    {
        public double H;
        public double S;
        public double V;

        public HsvColor(double h, double s, double v)
            : this()
        {
            this.H = h;
            this.S = s;
            this.V = v;
        }
    }

    static class ColorUtilities
    {
        /// <summary>
        /// Parameter order is r, b, g. v is the largest channel and s is delta / v, and the hue
        /// sector comes from the largest channel. Example: 255, 0, 0 gives H 0, S 1, V 1.
        /// </summary>
        public static HsvColor ConvertRgbToHsv(int r, int b, int g)
        {
            double delta, min;
            double h = 0, s, v;
            
            min = Math.Min(Math.Min(r, g), b);
            v = Math.Max(Math.Max(r, g), b);
            delta = v - min;
            // Black gives saturation 0, which avoids dividing by zero.
            if (v == 0.0)
                s = 0;
            else
                s = delta / v;

            // Greys, with all channels equal, get hue 0.
            if (s == 0)
                h = 0.0;

            else
            {
                if (r == v)
                    h = (g - b) / delta;
                else if (g == v)
                    h = 2 + (b - r) / delta;
                else if (b == v)
                    h = 4 + (r - g) / delta;
                h *= 60;
                // Negative hues wrap around: with red largest and b > g, (g − b) / delta = −0.5
                // gives −30, then 330.
                if (h < 0.0)
                    h = h + 360;
            }
            // Only V is scaled from 0–255 to 0–1; S is already a ratio.
            return new HsvColor(h,s,v / 255);
        }

        /// <summary>
        /// Expects h in degrees 0–360 and s and v in 0–1.
        /// </summary>
        public static Color ConvertHsvToRgb(double h, double s, double v)
        {
            double r=0, g=0, b=0;
            if (s == 0)
            {
                r = v;
                g=v;
                b=v;
            }
            else
            {
                int i;
                double f, p, q, t;
                
                // A hue of 360 is mapped to 0, the same red.
                if (h == 360)
                    h = 0;
                else
                    h = h / 60;
 
                // i is the 60° sector and f the position within it. Example h 90, s 1, v 1: 1.5
                // gives i 1, f 0.5, p 0, q 0.5; case 1 then gives r 0.5, g 1, b 0.
                i = (int)Math.Truncate(h);
                f =  h - i;
 
                p = v * (1.0 - s);
                q = v * (1.0 - (s * f));
                t = v * (1.0 - (s * (1.0 - f)));
 
                switch (i)
                {
                    case 0:
                        r = v;
                        g = t;
                        b=p;
                        break;
                    case 1:
                         r = q;
                         g = v;
                         b = p;
                        break;
                    case 2:
                         r=p;
                         g=v;
                         b=t;
                        break;
                    case 3:
                         r=p;
                         g=q;
                         b=v; 
                        break;
                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;
                    // Covers sector 5, hues from 300 up to 360.
                    default:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }
            // Channels are scaled to 0–255 and truncated, so 0.5 becomes 127.
            return Color.FromArgb(255,(byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }


        /// <summary>
        /// Produces 30 colors: hues 0 to 336 in 12° steps, then red again to close the loop; the
        /// capacity of 8 is only the initial size.
        /// </summary>
        public static List<Color> GenerateHsvSpectrum()
        {
            List<Color> spectrum = new List<Color>(8);
            for (int i = 0; i < 29; i++)
                spectrum.Add(ColorUtilities.ConvertHsvToRgb(i*12,1,1));
            spectrum.Add(ColorUtilities.ConvertHsvToRgb(0, 1, 1)); //deep red
            return spectrum;
        }
    }

  
}
