namespace Obtanix.ToolKit.PresentationView
{
    /// <summary>
    /// What a type descriptor factory is got or let go for: the page a page view shows.
    /// </summary>
    public enum FactoryCreationReason
    {
        Page
    }
}
