/*
 * Yields the indices 0 to length - 1 in random order by sorting them on a random key drawn for
 * each index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallAceWhist {
	internal static class RandomExtensions  {
		public static IEnumerable<int> RandomOrder(this Random random, int length) {
			return Indices(length).OrderBy(i => random.NextDouble());
		}

		private static IEnumerable<int> Indices(int length) {
			for (var i = 0; i < length; i++) {
				yield return i;
			}
		}
	}
}
