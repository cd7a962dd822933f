/*
 * Returns fixed strings by integer key; a key that is not in the table throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Singletons
{
	internal static class StringHeap
	{
		private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
		{
			{ 2617, "x2" },
			{ 2622, "-" },
			{ 2629, "-" }
		};

		internal static string ReadStringAt(int offset)
		{
			return Strings[offset];
		}
	}
}
