namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// How several data log files are opened: merged into one source (Open) or overlaid as
    /// separate sources, or ask each time. The second names are those older callers use for the
    /// same choices.
    /// </summary>
    public enum DataLogFileOpenAction
    {
        AlwaysPrompt,
        Open,
        Overlay,
        Prompt = AlwaysPrompt,
        Merge = Open,
        OpenMerged = Open,
        OpenIndividually = Overlay
    }
}
