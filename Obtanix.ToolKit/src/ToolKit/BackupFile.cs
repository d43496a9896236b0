using System.IO;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// A copy of a file taken before it is overwritten, so a failed save can put the old file
    /// back. A file that did not exist has no copy, and restoring leaves nothing in its place.
    /// </summary>
    public class BackupFile
    {
        private readonly string _filePath;
        private string _backupPath;

        public BackupFile(string filePath)
        {
            _filePath = filePath;
        }

        public void Backup()
        {
            _backupPath = null;
            if (File.Exists(_filePath))
            {
                _backupPath = Path.GetTempFileName();
                File.Copy(_filePath, _backupPath, true);
            }
        }

        /// <summary>
        /// Puts the backed-up file back in place of whatever is at the path now.
        /// </summary>
        public void Restore()
        {
            if (File.Exists(_filePath))
            {
                File.Delete(_filePath);
            }
            if (_backupPath != null && File.Exists(_backupPath))
            {
                File.Move(_backupPath, _filePath);
                _backupPath = null;
            }
        }
    }
}
