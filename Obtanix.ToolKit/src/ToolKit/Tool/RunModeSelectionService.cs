/*
 * Keeps an ordered list of selected graph nodes with no duplicates and raises SelectionChanged
 * with a fresh array snapshot after each change. Adding a node already selected, or removing one
 * that is not, changes nothing and raises nothing. Clearing always raises the event, even when the
 * selection was already empty.
 */
using System;
using System.Collections.Generic;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public class RunModeSelectionService : IRunModeSelectionService
    {
        private List<Node> _selectedNodes = new List<Node>();

        public event Action<Node[]> SelectionChanged;

        public Node[] SelectedNodes
        {
            // Returns a copy, so callers and event handlers cannot change the internal list.
            get { return _selectedNodes.ToArray(); }
        }

        public int SelectedCount
        {
            get { return _selectedNodes.Count; }
        }

        public bool IsSelected(Node node)
        {
            return _selectedNodes.Contains(node);
        }

        public void AddSelection(Node node)
        {
            if (!IsSelected(node))
            {
                _selectedNodes.Add(node);
                if (SelectionChanged != null)
                    SelectionChanged(SelectedNodes);
            }
        }

        public void RemoveSelection(Node node)
        {
            if (IsSelected(node))
            {
                _selectedNodes.Remove(node);
                if (SelectionChanged != null)
                    SelectionChanged(SelectedNodes);
            }
        }

        public void ClearAllSelections()
        {
            _selectedNodes.Clear();
            if (SelectionChanged != null)
                SelectionChanged(SelectedNodes);
        }
    }
}
