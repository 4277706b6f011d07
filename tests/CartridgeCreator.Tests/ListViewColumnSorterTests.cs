using System.Windows.Forms;
using Xunit;

namespace CartridgeCreator.Tests
{
    public class ListViewColumnSorterTests
    {
        // Set up as the ZXC4 panel does: the sorter attached with SortOrder.None. Mono only sorts
        // a list view whose handle exists, and then after every Add and Insert too.
        static ListView NewList(ListViewColumnSorter sorter, int count)
        {
            ListView list = new ListView();
            list.View = View.Details;
            list.ListViewItemSorter = sorter;
            sorter.Order = SortOrder.None;
            sorter.SortColumn = 0;
            Assert.NotEqual(System.IntPtr.Zero, list.Handle);
            for (int i = 0; i < count; i++)
            {
                ListViewItem item = new ListViewItem(i.ToString());
                item.SubItems.Add(new[] { "beta", "Alpha", "gamma" }[i % 3] + i);
                list.Items.Add(item);
            }
            return list;
        }

        static string Column(ListView list, int column)
        {
            string text = "";
            foreach (ListViewItem item in list.Items)
                text += item.SubItems[column].Text + " ";
            return text.Trim();
        }

        [Fact]
        public void SortsByTheColumnTextIgnoringCase()
        {
            ListViewColumnSorter sorter = new ListViewColumnSorter();
            ListView list = NewList(sorter, 3);

            sorter.Order = SortOrder.Ascending;
            sorter.SortColumn = 1;
            list.Sort();
            Assert.Equal("Alpha1 beta0 gamma2", Column(list, 1));

            sorter.Order = SortOrder.Descending;
            list.Sort();
            Assert.Equal("gamma2 beta0 Alpha1", Column(list, 1));
        }

        [Fact]
        public void NoneKeepsTheListOrderThroughAddsInsertsAndSorts()
        {
            ListViewColumnSorter sorter = new ListViewColumnSorter();
            ListView list = NewList(sorter, 30);
            string expected = Column(list, 0);
            Assert.Equal(string.Join(" ", System.Linq.Enumerable.Range(0, 30)), expected);

            // A move up, as the panel does it: a copy inserted one place higher, then the original removed.
            ListViewItem moved = list.Items[20];
            list.Items.Insert(19, (ListViewItem)moved.Clone());
            list.Items.Remove(moved);
            list.Sort();

            Assert.Equal(expected.Replace(" 19 20 ", " 20 19 "), Column(list, 0));
        }
    }
}
