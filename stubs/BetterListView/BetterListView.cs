// Stand-in for ComponentOwl's BetterListView, a commercial WinForms control that no package registry serves:
// only the sub-item comparison that Singletons.SubItemComparer builds on.
namespace ComponentOwl.BetterListView
{
    public class BetterListViewSubItem
    {
        public BetterListViewSubItem(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public enum BetterListViewSortMethod
    {
        Auto
    }

    public class BetterListViewItemComparer
    {
        public int Compare(BetterListViewSubItem itemA, BetterListViewSubItem itemB, BetterListViewSortMethod sortMethod, int order)
        {
            return CompareSubItems(itemA, itemB, sortMethod, order);
        }

        protected virtual int CompareSubItems(BetterListViewSubItem itemA, BetterListViewSubItem itemB, BetterListViewSortMethod sortMethod, int order)
        {
            return string.Compare(itemA == null ? null : itemA.Text, itemB == null ? null : itemB.Text) * order;
        }
    }
}
