namespace Obtanix.ToolKit.ImageRepresentations
{
    /// <summary>
    /// How an image's data is encoded: a bitmap (PNG) or a vector drawing (SVG).
    /// </summary>
    public enum ImageType
    {
        Raster,
        Vector
    }
}
