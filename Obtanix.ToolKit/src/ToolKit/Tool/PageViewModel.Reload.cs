namespace Obtanix.ToolKit.Tool
{
    public abstract partial class PageViewModel
    {
        /// <summary>
        /// Shows the current page again: its controls leave the view and come back, built anew
        /// (after the tool's shared components or the language changed).
        /// </summary>
        protected void ReloadContainerPage()
        {
            var page = _containerPage ?? CurrentPage;
            SwitchContainerPage(null);
            SwitchContainerPage(page);
        }
    }
}
