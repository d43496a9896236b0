namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// What a help link names: a topic or topic id of a compiled HTML help file, or a page or
    /// named destination of a PDF help file.
    /// </summary>
    public enum HelpLinkType
    {
        None,
        HtmlHelpTopic,
        HtmlHelpTopicId,
        PdfPage,
        PdfDestination
    }
}
