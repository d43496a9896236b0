using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The scrolling area of an editor window that holds the page view (or, while designing, the
    /// design surface).
    /// </summary>
    public class WorkspacePanel : Panel
    {
        public WorkspacePanel()
        {
            AutoScroll = true;
            DoubleBuffered = true;
        }
    }
}
