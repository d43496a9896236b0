using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// An entry of a tree shown in a drop-down tree (ComboBoxTreeView): its identity, its path
    /// from the root, its children and the text it is shown and found by.
    /// </summary>
    public interface ITreeItemViewModel : INotifyPropertyChanged
    {
        Guid Guid { get; }

        /// <summary>
        /// The entries from the root down to this one, this one last.
        /// </summary>
        IEnumerable<ITreeItemViewModel> Hierarchy { get; }

        /// <summary>
        /// The text typing in the closed drop-down finds the entry by.
        /// </summary>
        string SelectedValuePath { get; }

        /// <summary>
        /// The text the drop-down shows for the selected entry.
        /// </summary>
        string DisplayValuePath { get; }

        bool IsExpanded { get; set; }

        bool IsSelected { get; set; }

        IEnumerable<ITreeItemViewModel> GetChildren();
    }
}
