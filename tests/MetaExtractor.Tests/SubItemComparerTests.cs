/*
 * Checks that SubItemComparer orders sub-items by the kind of value their text holds: numbers by
 * value, date-times in time order, other text alphabetically. An order of -1 reverses the result,
 * and a missing sub-item is passed to the base comparison.
 */
using System.Collections.Generic;
using System.Linq;
using ComponentOwl.BetterListView;
using Singletons;
using Xunit;

namespace MetaExtractor.Tests
{
    public class SubItemComparerTests
    {
        /// <summary>
        /// Sorting uses the comparer with the given order. All inputs are distinct, so List.Sort's
        /// lack of stability does not affect the result.
        /// </summary>
        private static string[] Sort(int order, params string[] texts)
        {
            var comparer = new SubItemComparer();
            List<BetterListViewSubItem> items = texts.Select(text => new BetterListViewSubItem(text)).ToList();
            items.Sort((a, b) => comparer.Compare(a, b, BetterListViewSortMethod.Auto, order));
            return items.Select(item => item.Text).ToArray();
        }

        [Fact]
        public void SortsNumbersDatesAndTextByTheirKind()
        {
            // Plain text order would give "10", "100", "9", so this passes only if the strings are
            // compared as numbers.
            Assert.Equal(new[] { "9", "10", "100" }, Sort(1, "100", "9", "10"));
            // As text, "10:00" sorts before "9:00" because '1' comes before '9', so the
            // chronological result shows the strings were parsed as dates.
            Assert.Equal(new[] { "2020-01-01 9:00:00", "2020-01-01 10:00:00" }, Sort(1, "2020-01-01 10:00:00", "2020-01-01 9:00:00"));
            Assert.Equal(new[] { "apple", "banana" }, Sort(1, "banana", "apple"));
            Assert.Equal(new[] { "10", "9" }, Sort(-1, "9", "10"));
        }

        [Fact]
        public void MissingSubItemIsLeftToTheBaseComparer()
        {
            var comparer = new SubItemComparer();
            // The base comparison compares the texts with string.Compare, where null sorts before
            // "a", and multiplies the result by the order, so -1 flips the sign.
            Assert.True(comparer.Compare(null, new BetterListViewSubItem("a"), BetterListViewSortMethod.Auto, 1) < 0);
            Assert.True(comparer.Compare(null, new BetterListViewSubItem("a"), BetterListViewSortMethod.Auto, -1) > 0);
        }
    }
}
