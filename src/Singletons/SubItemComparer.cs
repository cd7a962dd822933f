using ComponentOwl.BetterListView;
using System;

namespace Singletons
{
	internal sealed class SubItemComparer : BetterListViewItemComparer
	{
		public SubItemComparer()
		{
		}

		protected override int CompareSubItems(BetterListViewSubItem itemA, BetterListViewSubItem itemB, BetterListViewSortMethod sortMethod, int order)
		{
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			DateTime t = default(DateTime);
			DateTime t2 = default(DateTime);
			if (itemA == null || itemB == null)
			{
				return base.CompareSubItems(itemA, itemB, sortMethod, order);
			}
			if (int.TryParse(itemA.Text, out num2) && int.TryParse(itemB.Text, out num3))
			{
				num = num2.CompareTo(num3);
			}
			else if (DateTime.TryParse(itemA.Text, out t) && DateTime.TryParse(itemB.Text, out t2))
			{
				num = t.CompareTo(t2);
			}
			else
			{
				num = string.Compare(itemA.Text, itemB.Text);
			}
			return num * order;
		}
	}
}
