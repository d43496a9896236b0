using System;

namespace Obtanix.ToolKit.ColorRepresentations
{
    /// <summary>
    /// A colour already in use with the weight of keeping a new colour apart from it: the higher
    /// the ratio, the further a new colour has to be from it.
    /// </summary>
    public class ColorRatio
    {
        public ColorRatio(SerializableColor color, int ratio = 1)
        {
            Color = color ?? throw new ArgumentNullException(nameof(color));
            Ratio = ratio;
        }

        public SerializableColor Color { get; }

        public int Ratio { get; }
    }
}
