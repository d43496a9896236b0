/*
 * Lists every node below a tree item, lazily through LINQ: first all direct children, then each
 * child's full subtree in child order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKit
{
    public static class TreeItemViewModelExtensions
    {
        public static IEnumerable<ITreeItemViewModel> Descendants(this ITreeItemViewModel node)
        {
            return node.GetChildren().Concat(node.GetChildren().SelectMany(n => Descendants(n)));
        }
    }
}
