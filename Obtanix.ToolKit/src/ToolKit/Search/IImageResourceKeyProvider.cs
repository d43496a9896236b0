namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Names the icon (an image resource key) shown for a component in search results and trees.
    /// </summary>
    public interface IImageResourceKeyProvider
    {
        string ImageResourceKey { get; }
    }
}
