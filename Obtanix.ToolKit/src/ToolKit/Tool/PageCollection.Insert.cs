namespace Obtanix.ToolKit.Tool
{
    public partial class PageCollection
    {
        /// <summary>
        /// Inserts the page after the enumerator's page (first when it has none) and moves the
        /// enumerator to it.
        /// </summary>
        public void InsertPageAfter(PageCollectionEnumerator enumerator, Page page)
        {
            InsertPage(page, GetIndexOf(enumerator.Current) + 1);
            enumerator.Current = page;
        }
    }
}
