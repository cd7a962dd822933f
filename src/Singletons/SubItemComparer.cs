/*
 * Sorts list-view sub-items by value. It compares them as integers if both parse, otherwise as
 * dates, and otherwise as culture-sensitive text.
 */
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
			int result = 0;
			int numberA = 0;
			int numberB = 0;
			DateTime dateA = default(DateTime);
			DateTime dateB = default(DateTime);
			if (itemA == null || itemB == null)
			{
				return base.CompareSubItems(itemA, itemB, sortMethod, order);
			}
			// Both texts must parse: "9" and "10" compare as 9 before 10, where text order would
			// put "10" first.
			if (int.TryParse(itemA.Text, out numberA) && int.TryParse(itemB.Text, out numberB))
			{
				result = numberA.CompareTo(numberB);
			}
			else if (DateTime.TryParse(itemA.Text, out dateA) && DateTime.TryParse(itemB.Text, out dateB))
			{
				result = dateA.CompareTo(dateB);
			}
			else
			{
				result = string.Compare(itemA.Text, itemB.Text);
			}
			// A negative order flips the sign of the result and so reverses the sort direction.
			return result * order;
		}
	}
}
