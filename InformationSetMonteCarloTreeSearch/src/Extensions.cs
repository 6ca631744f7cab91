/*
 * Key-based set filters over sequences: each projects both sequences through a selector, then
 * keeps, counts or matches elements of the first by comparing keys. The search uses them to
 * compare moves by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InformationSetMonteCarloTreeSearch
{
    public static class Extensions
    {
        /// <summary>
        /// Unlike Enumerable.Except, duplicates in a are kept and their order preserved; e.g. a
        /// with keys [x, x, y] and b with keys [y] yields both x elements.
        /// </summary>
        public static IEnumerable<TCollection> ExceptOn<TCollection, TResult>(this IEnumerable<TCollection> a, IEnumerable<TCollection> b, Func<TCollection, TResult> prop)
        {
            IEnumerable<TResult> excepts = b.Select(prop);

            return a.Where((e) => !excepts.Contains(prop(e)));
        }

        public static int ExceptOnCount<TCollection, TResult>(this IEnumerable<TCollection> a, IEnumerable<TCollection> b, Func<TCollection, TResult> prop)
        {
            IEnumerable<TResult> excepts = b.Select(prop);

            return a.Count((e) => !excepts.Contains(prop(e)));
        }

        public static IEnumerable<TCollection> IntersectsOn<TCollection, TResult>(this IEnumerable<TCollection> a, IEnumerable<TCollection> b, Func<TCollection, TResult> prop)
        {
            IEnumerable<TResult> intersect = b.Select(prop);

            return a.Where((e) => intersect.Contains(prop(e)));
        }
    }
}
