using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CartridgeCreator
{
    /// <summary>
    /// Orders list view items by the text of one column, ignoring case. With SortOrder.None the
    /// items keep the order they are in.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        private int m_sortColumn;
        private SortOrder m_order;
        /// <summary>
        /// For SortOrder.None: the position each item had when the current sort began.
        /// </summary>
        private Dictionary<ListViewItem, int> m_positions;

        public ListViewColumnSorter()
        {
            m_sortColumn = 0;
            m_order = SortOrder.None;
            m_positions = new Dictionary<ListViewItem, int>();
        }

        public int SortColumn
        {
            get { return m_sortColumn; }
            set { m_sortColumn = value; }
        }

        /// <summary>
        /// Setting the order forgets the recorded positions: a sort by a column moves the items
        /// without adding or removing any, so they could not tell that they are out of date.
        /// </summary>
        public SortOrder Order
        {
            get { return m_order; }
            set
            {
                m_order = value;
                m_positions.Clear();
            }
        }

        public int Compare(object x, object y)
        {
            ListViewItem itemX = (ListViewItem)x;
            ListViewItem itemY = (ListViewItem)y;

            if (m_order == SortOrder.None)
            {
                // Mono sorts the list again after every Add and Insert, and its sort does not keep
                // equal items in order, so answering "equal" here would shuffle a list of more
                // than 16 items. The items are compared by where they stood when the sort began.
                RecordPositions(itemX.ListView.Items);
                return m_positions[itemX].CompareTo(m_positions[itemY]);
            }

            int result = String.Compare(itemX.SubItems[m_sortColumn].Text, itemY.SubItems[m_sortColumn].Text, true);

            if (m_order == SortOrder.Descending)
            {
                return -result;
            }

            return result;
        }

        /// <summary>
        /// A sort moves items but never adds or removes any, so the positions are taken again only
        /// when the list holds other items than those recorded. That is the first comparison of a
        /// sort after an item was added, inserted or removed, before anything has moved.
        /// </summary>
        private void RecordPositions(ListView.ListViewItemCollection items)
        {
            bool recorded = (m_positions.Count == items.Count);

            for (int i = 0; recorded && i < items.Count; i++)
            {
                recorded = m_positions.ContainsKey(items[i]);
            }

            if (!recorded)
            {
                m_positions.Clear();

                for (int i = 0; i < items.Count; i++)
                {
                    m_positions[items[i]] = i;
                }
            }
        }
    }
}
