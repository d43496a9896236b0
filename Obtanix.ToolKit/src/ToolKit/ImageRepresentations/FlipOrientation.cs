namespace Obtanix.ToolKit.ImageRepresentations
{
    /// <summary>
    /// How a picture is mirrored before it is shown.
    /// </summary>
    public enum FlipOrientation
    {
        None,
        Horizontal,
        Vertical,
        Both
    }
}
