using System;
using System.Collections;
using System.Windows.Forms;

namespace ObleNex.DraveRel.UI
{
    /// <summary>
    /// Sorts list items by the text of one column.
    /// </summary>
    class ListViewItemComparer : IComparer
    {
        private readonly int column;

        public ListViewItemComparer(int column)
        {
            this.column = column;
        }

        public int Compare(object x, object y)
        {
            return String.Compare(((ListViewItem)x).SubItems[column].Text, ((ListViewItem)y).SubItems[column].Text);
        }
    }
}
