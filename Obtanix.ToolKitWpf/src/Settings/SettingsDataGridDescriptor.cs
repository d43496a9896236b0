using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The rows of the settings of a generic settings editor panel (one row a setting); the rows
    /// are replaced at once when they are sorted or some are added or removed.
    /// </summary>
    public class SettingsDataGridDescriptor : DataGridDescriptor
    {
        public SettingsDataGridDescriptor() : base(new DataGridColumnsConfiguration())
        {
        }

        /// <summary>
        /// Makes the rows, in their order, the rows of the grid; AddingOrRemovingChildrenFinished
        /// is raised once.
        /// </summary>
        public void ReplaceRows(IEnumerable<DataGridRowDescriptor> rows)
        {
            var newRows = rows.ToList();
            BeginAddingOrRemovingChildren();
            foreach (var row in Rows.ToList())
            {
                RemoveChild(row);
            }
            foreach (var row in newRows)
            {
                AddChild(row);
            }
            EndAddingOrRemovingChildren();
        }
    }
}
