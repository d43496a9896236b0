namespace Obtanix.ToolKit.ColorRepresentations
{
    public partial class SerializableColor
    {
        /// <summary>
        /// The colour as one ARGB number (e.g. to name a resource per colour).
        /// </summary>
        public uint ArgbValue => Argb;

        /// <summary>
        /// True when nothing shows through the colour.
        /// </summary>
        public bool IsOpaque => A == 255;
    }
}
