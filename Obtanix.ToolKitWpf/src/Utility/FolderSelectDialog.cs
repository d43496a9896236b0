using System.Windows;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// Lets the user select a folder, starting in InitialDirectory, in a dialog owned by a WPF
    /// window.
    /// </summary>
    public class FolderSelectDialog
    {
        public string InitialDirectory { get; set; }

        /// <summary>
        /// The folder selected; the initial folder until one is.
        /// </summary>
        public string FolderName { get; private set; }

        /// <summary>
        /// True when the user selected a folder.
        /// </summary>
        public bool ShowDialog(Window owner)
        {
            FolderName = InitialDirectory;
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = InitialDirectory, ShowNewFolderButton = true })
            {
                bool isSelected = dialog.ShowDialog(new WindowWrapper(owner)) == System.Windows.Forms.DialogResult.OK;
                if (isSelected)
                {
                    FolderName = dialog.SelectedPath;
                }

                return isSelected;
            }
        }
    }
}
