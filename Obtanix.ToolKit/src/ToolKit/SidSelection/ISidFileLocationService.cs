namespace Obtanix.ToolKit.SidSelection
{
    /// <summary>
    /// Told when the folders SID files are looked for in have changed, so that SID documents are
    /// found in the new folders from then on.
    /// </summary>
    public interface ISidFileLocationService
    {
        void SidFileLocationsChanged();
    }
}
