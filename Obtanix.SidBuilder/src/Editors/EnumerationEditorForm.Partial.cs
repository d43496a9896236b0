/*
 * Sorts list view rows by the text of one column. When both cells parse as integers they are
 * compared as numbers, so "10" sorts after "9"; otherwise the two strings are compared as text.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Obtanix.SidBuilder.Editors
{
    /// <summary>
    /// Compares list view items by the text of one column, numerically where both are integers.
    /// </summary>
    class ListViewItemComparer : IComparer
    {
        private int _col;
        public ListViewItemComparer()
        {
            _col = 0;
        }

        public ListViewItemComparer(int column)
        {
            _col = column;
        }

        public int Compare(object x, object y)
        {
            string s1 = ((System.Windows.Forms.ListViewItem)x).SubItems[_col].Text;
            string s2 = ((System.Windows.Forms.ListViewItem)y).SubItems[_col].Text;
            int n1 = 0;
            int n2 = 0;
            // If either cell does not parse, for example "3" against "Else", the pair falls back
            // to string comparison, so mixed numeric and text rows are ordered by text rules.
            if (int.TryParse(s1, out n1) && int.TryParse(s2, out n2))
            {
                return n1.CompareTo(n2);
            }
            return s1.CompareTo(s2);
        }
    }
}
