using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// What changed in a BarCollection or ThresholdCollection: the kind of change and the bar or
    /// threshold added, removed or edited (null for a reset).
    /// </summary>
    public class ListChangedEventArgs : EventArgs
    {
        private readonly object _item;

        public ListChangedEventArgs(ListChangedType listChangedType, object item)
        {
            ListChangedType = listChangedType;
            _item = item;
        }

        public ListChangedType ListChangedType { get; }

        public Bar BarItem => _item as Bar;

        public Threshold ThresholdItem => _item as Threshold;
    }
}
