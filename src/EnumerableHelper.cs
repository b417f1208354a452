/*
 * Extends sequences with LINQ-style helpers: a ForEach, recursive expansion of related items, a
 * line-per-item dump, and set operations that compare items with a caller-supplied equality
 * function instead of an IEqualityComparer. The comparison-based operations test every pair, so
 * their cost grows with the product of the two sizes, and their results are deferred queries that
 * run the function again on each enumeration. The single-item Concat, Union and Except overloads
 * wrap the item in a one-element list and pass it to a sequence version, sometimes the standard
 * LINQ one.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace jalneLin.Filing.CommonLayer.Core
{
    public static class EnumerableHelper
    {
        /// <summary>
        /// Runs the action on each item in order; an exception from the action stops the loop at
        /// that item.
        /// </summary>
        public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Returns the source followed by its relatives level by level: each item's non-null
        /// relator result, then theirs, until a level is empty. From [A] with A→B→C→null the levels
        /// are [A], [B], [C], giving A, B, C. The relation must reach null at some point, or the
        /// recursion continues.
        /// </summary>
        public static IEnumerable<TSource> IncludeRelatives<TSource>(this IEnumerable<TSource> source, Func<TSource, TSource> relator)
            where TSource : class
        {
            // children stays deferred, so relator runs again each time this level is enumerated,
            // including the Any check below.
            var children = source.Select(relator).Where(child => child != null);

            if (!children.Any())
            {
                // An empty level ends the recursion and returns the source unchanged.
                return source;
            }

            // Any is evaluated on every level before returning, so the full depth is walked here
            // even though the concatenation itself is lazy.
            return source.Concat(children.IncludeRelatives(relator));
        }

        /// <summary>
        /// Each item can yield many relatives, so a level holds all non-null relatives of every
        /// item in the level above, duplicates included.
        /// </summary>
        public static IEnumerable<TSource> IncludeRelatives<TSource>(this IEnumerable<TSource> source, Func<TSource, IEnumerable<TSource>> relator)
            where TSource : class
        {
            var children = source.SelectMany(relator).Where(child => child != null);

            if (!children.Any())
            {
                return source;
            }

            return source.Concat(children.IncludeRelatives(relator));
        }

        /// <summary>
        /// A relative that fails predicate is dropped, and its own relatives are never explored.
        /// </summary>
        public static IEnumerable<TSource> IncludeRelatives<TSource>(this IEnumerable<TSource> source, Func<TSource, TSource> relator, Func<TSource, bool> predicate)
            where TSource : class
        {
            var children = source.Select(relator).Where(child => child != null).Where(predicate);

            if (!children.Any())
            {
                return source;
            }

            return source.Concat(children.IncludeRelatives(relator, predicate));
        }

        /// <summary>
        /// Many-relatives expansion with the same predicate pruning as above.
        /// </summary>
        public static IEnumerable<TSource> IncludeRelatives<TSource>(this IEnumerable<TSource> source, Func<TSource, IEnumerable<TSource>> relator, Func<TSource, bool> predicate)
            where TSource : class
        {
            var children = source.SelectMany(relator).Where(child => child != null).Where(predicate);

            if (!children.Any())
            {
                return source;
            }

            return source.Concat(children.IncludeRelatives(relator, predicate));
        }

        /// <summary>
        /// Each item's text goes on its own line, with a newline after the last one as well; an
        /// empty source gives an empty string, and a null reference item throws at ToString.
        /// </summary>
        public static string ContentsToString<TSource>(this IEnumerable<TSource> source)
        {
            var builder = new StringBuilder();

            foreach (var item in source)
	        {
		        builder.AppendLine(item.ToString());
	        }

            return builder.ToString();
        }

        /// <summary>
        /// Determines whether two sequences are equal according to a specified predicate
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of both the sequences</typeparam>
        /// <param name="source">The sequence to compare</param>
        /// <param name="second">The sequence to compare with</param>
        /// <param name="equalsFunc">The function to use to determine if the two item are equal</param>
        /// <returns>
        /// true if both the sequences are lexically equivalent, otherwise false
        /// </returns>
        public static bool SequenceEqual<TSource>(this IEnumerable<TSource> source, IEnumerable<TSource> second, Func<TSource, TSource, bool> equalsFunc)
        {
            // Unequal counts return false without ever calling equalsFunc.
            if (source.Count() != second.Count())
            {
                return false;
            }
            // Count and ElementAt are evaluated on each pass; lists answer them directly, while
            // other sequences enumerate from the start each time.
            for (int i = 0; i < source.Count(); i++) 
            {

                if (!equalsFunc(source.ElementAt(i), second.ElementAt(i)))
                {
                    return false; 
                }
            }

            return true; 
        }

        /// <summary>
        /// Keeps the first item of each group that equalsFunc calls equal, in source order and
        /// lazily; each new item is compared, as first argument, with every item kept so far.
        /// </summary>
        public static IEnumerable<TSource> Distinct<TSource>(this IEnumerable<TSource> source,
            Func<TSource, TSource, bool> equalsFunc)
        {
            List<TSource> distinctList = new List<TSource>();

            foreach (var item in source)
            {
                if (!distinctList.Any(otherItem => equalsFunc(item, otherItem)))
                {
                    distinctList.Add(item);
                    // Yielding right after the add lets a consumer stop early without reading the
                    // rest of the source.
                    yield return item;
                }
            }
        }

        public static IEnumerable<TSource> Intersect<TSource>(this IEnumerable<TSource> source,
            IEnumerable<TSource> second, Func<TSource, TSource, bool> equalsFunc)
        {
            // Keeps source items that match any item of second, in source order; repeats in source
            // are kept, unlike the standard Intersect.
            return source.Where(item1 => second.Any(item2 => equalsFunc(item1, item2)));
        }

        public static IEnumerable<TSource> Concat<TSource>(this IEnumerable<TSource> source, TSource second)
        {
            return Concat(source, second, false);
        }

        public static IEnumerable<TSource> Concat<TSource>(this IEnumerable<TSource> source, TSource second, bool itemFirst)
        {
            // itemFirst decides the side: [2,3] with 1 gives [1,2,3] when true and [2,3,1] when
            // false.
            if (itemFirst)
                return (new List<TSource>() { second }).Concat(source);

            return source.Concat((new List<TSource>() { second }));
        }

        public static IEnumerable<TSource> Union<TSource>(this IEnumerable<TSource> source,
            IEnumerable<TSource> second, Func<TSource, TSource, bool> equalsFunc)
        {
            // Appends only the items of second that match no source item; repeats within either
            // sequence stay. Source [1,2] and second [2,3,3] give [1,2,3,3].
            return source.Concat(second.Where(item2 => source.All(item1 => !equalsFunc(item1, item2))));
        }

        public static IEnumerable<TSource> Union<TSource>(this IEnumerable<TSource> source,
            TSource second)
        {
            // A list argument does not fit this class's single-item overload, so this resolves to
            // the standard LINQ Union, which also drops repeats already in source under default
            // equality.
            return source.Union(new List<TSource>() { second });
        }

        public static IEnumerable<TSource> Union<TSource>(this IEnumerable<TSource> source,
            TSource second, IEqualityComparer<TSource> comparer)
        {
            // Resolves to the standard LINQ Union with the comparer.
            return source.Union(new List<TSource>() { second }, comparer);
        }

        public static IEnumerable<TSource> Union<TSource>(this IEnumerable<TSource> source,
            TSource second, Func<TSource, TSource, bool> equalsFunc)
        {
            // Resolves to the equalsFunc Union above.
            return source.Union(new List<TSource>() { second }, equalsFunc);
        }

        public static IEnumerable<TSource> Except<TSource>(this IEnumerable<TSource> source,
            IEnumerable<TSource> second, Func<TSource, TSource, bool> equalsFunc)
        {
            // Keeps source items that match no item of second, in order; repeats in source stay.
            return source.Where(item1 => second.All(item2 => !equalsFunc(item1, item2)));
        }

        public static IEnumerable<TSource> Except<TSource>(this IEnumerable<TSource> source,
            TSource second)
        {
            // Resolves to the standard LINQ Except, which also removes repeats from the result.
            return source.Except(new List<TSource>() { second });
        }

        public static IEnumerable<TSource> Except<TSource>(this IEnumerable<TSource> source,
            TSource second, IEqualityComparer<TSource> comparer)
        {
            return source.Except(new List<TSource>() { second }, comparer);
        }

        public static IEnumerable<TSource> Except<TSource>(this IEnumerable<TSource> source,
            TSource second, Func<TSource, TSource, bool> equalsFunc)
        {
            return source.Except(new List<TSource>() { second }, equalsFunc);
        }
    }    
}
