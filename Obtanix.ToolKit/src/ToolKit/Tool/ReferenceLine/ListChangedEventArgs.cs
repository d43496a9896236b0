using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.ReferenceLine
{
    /// <summary>
    /// What changed in a <see cref="ReferenceLineCollection"/>: the kind of change and the
    /// reference line added, removed or edited (null for a reset).
    /// </summary>
    public class ListChangedEventArgs : EventArgs
    {
        public ListChangedEventArgs(ListChangedType listChangedType, object referenceLine)
        {
            ListChangedType = listChangedType;
            ReferenceLineItem = referenceLine as ReferenceLine;
        }

        public ListChangedType ListChangedType { get; }

        public ReferenceLine ReferenceLineItem { get; }
    }
}
