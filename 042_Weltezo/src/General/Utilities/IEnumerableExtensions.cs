using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.General.Utilities
{
    /// <summary>
    /// Sequence helpers. Several of them enumerate their source more than once, so a one-shot or
    /// costly query is run again each time.
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Splits an <see cref="IEnumerable{TElement}"/> into <paramref name="n"/> parts.
        /// </summary>
        public static IEnumerable<IEnumerable<TElement>> SplitList<TElement>(this IEnumerable<TElement> list, int n)
        {
            // n must be positive, since 0 throws DivideByZeroException. All lines are built
            // eagerly, and when n exceeds the item count, lines with no extra items are empty.
            var splitLists = new List<List<TElement>>();

            // Count() enumerates the source here and again on the next line, and the loop below
            // enumerates it a third time.
            var minPerLine = list.Count() / n;
            var mod = list.Count() % n;

            // Split the odd lines at the middle of the stack.
            var middle = n / 2;

            var accommodateMoreInFirstLine = 0;
            var accommodateMoreInLastLine = 0;
            // The remainder goes to the lines around index middle. For even n it is split between
            // lines middle-1 and middle, with the larger half on middle. For odd n all of it goes
            // to line middle-1. So 10 items in 4 lines gives 2, 3, 3, 2, and 8 items in 3 lines
            // gives 4, 2, 2.
            if (n % 2 == 0)
            {
                accommodateMoreInFirstLine = mod / 2;
                accommodateMoreInLastLine = mod - accommodateMoreInFirstLine;
            }
            else
            {
                accommodateMoreInFirstLine = mod;
            }

            var enumerator = list.GetEnumerator();

            // The enumerator is primed once, then each item is read from Current and advanced. The
            // line sizes add up to the item count, so Current is never read past the end.
            enumerator.MoveNext();

            for (int i = 0; i < n; i++)
            {
                var lineList = new List<TElement>();

                // Find the number of items on this line
                var itemsOnThisLine = minPerLine;

                if(mod > 0)
                {
                    if (i + 1 == middle)
                    {
                        itemsOnThisLine += accommodateMoreInFirstLine;
                    }
                    else if (i == middle)
                    {
                        itemsOnThisLine += accommodateMoreInLastLine;
                    }
                }

                for (int j = 0; j < itemsOnThisLine; j++)
                {
                    lineList.Add(enumerator.Current);

                    enumerator.MoveNext();
                }

                splitLists.Add(lineList);
            }

            return splitLists.AsEnumerable();
        }

        public static IEnumerable<IEnumerable<TElement>> AsEnumerable<TElement>(this List<List<TElement>> list)
        {
            // Lazy projection over the same outer list; each inner list is exposed as it is, not
            // copied.
            return list.Select(item => item.AsEnumerable());
        }

        /// <summary>
        /// ob is captured at call time and yielded as a one-element sequence once enumerated.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T ob){
              yield return ob;
        }

        /// <summary>
        /// Returns a new <see cref="IEnumerable{T}"/> with the specified <paramref name="ob"/> added before adding the
        /// contents of the existing <paramref name="enumerable"/> collection
        /// </summary>
        /// <typeparam name="T">The type of thing in the collection</typeparam>
        /// <param name="enumerable">The collection to add the thing to</param>
        /// <param name="ob">The thing to add to the collection</param>
        /// <returns>A new <see cref="IEnumerable{T}"/> with the requested objects added as the first elements</returns>
        public static IEnumerable<T> Prepend<T>(this IEnumerable<T> enumerable, T ob)
        {
            return ToEnumerable(ob).Concat(enumerable);
        }

        /// <summary>
        /// Returns a new <see cref="IEnumerable{T}"/> with the contents of the existing <paramref name="enumerable"/>
        /// collection followed by the <paramref name="ob"/>.
        /// </summary>
        /// <typeparam name="T">The type of thing in the collection</typeparam>
        /// <param name="enumerable">The collection to add the thing to</param>
        /// <param name="ob">The thing to add to the collection</param>
        /// <returns>A new <see cref="IEnumerable{T}"/> with the requested objects added as the last elements</returns>

        public static IEnumerable<T> Append<T>(this IEnumerable<T> enumerable, T ob)
        {
            return enumerable.Concat(ToEnumerable(ob));
        }

        /// <summary>
        /// Returns a list of <paramref name="item1"/> and <paramref name="item2"/>, in that order
        /// </summary>
        /// <typeparam name="T">Type the the items will be stored as</typeparam>
        /// <param name="item1">First thing to store in the pair</param>
        /// <param name="item2">Second thing to store in the pair</param>
        public static IEnumerable<T> Append<T>(this T item1, T item2)
        {
            yield return item1;
            yield return item2;
        }

        /// <summary>
        /// Extension method to allow using boolean to retrieve a value from a collection
        /// </summary>
        /// <typeparam name="TSource">The type of the objects to retrieve from the collection</typeparam>
        /// <param name="source">The collection to get the objects from</param>
        /// <param name="predicate">The function to perform on each item in the collection until one is found that satisfies the condition</param>
        /// <param name="value">Output parameter of the item if found, or <c>default(<paramref name="TSource"/>)</c> if not</param>
        /// <returns><c>true</c> if a matching item was found, <c>false</c> if not</returns>
        public static bool FirstOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, out TSource value)
            where TSource : struct
        {
            // The bool tells a match that equals default(TSource) apart from no match, which the
            // value alone cannot do. The search stops at the first match.
            foreach (TSource source2 in source)
            {
                if (predicate(source2))
                {
                    value = source2;
                    return true;
                }
            }
            value = default(TSource);
            return false;
        }


        /// <summary>
        /// Enumerate the sequence until a predicate is met
        /// </summary>
        /// <param name="source">The sequence of items.</param>
        /// <param name="predicate">The condition to use to stop the enumeration.</param>
        /// <returns>After skipping until the predicate is met, the item before the one where the condition is met. Or if
        /// lastIfNotMatch is true then returns the last item in the collection if the predicate is not met.
        /// If <paramref name="lastIfNotMatched"/> is false it will return <c>default(T)</c> when not matched.</returns>
        /// <typeparam name="TSource">The type of the objects in the collection.</typeparam>
        public static TSource SkipUntil<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate,
            bool lastIfNotMatched = true)
        {
            // Holds the element seen just before the current one. For 1, 2, 3: x == 3 gives 2, and
            // x == 1 gives default because nothing precedes it. No match gives 3 or default per
            // lastIfNotMatched, and an empty source gives default.
            TSource retVal = default(TSource);
            foreach (TSource source2 in source)
            {
                if (predicate(source2))
                {
                    return retVal;
                }

                retVal = source2;
            }

            return lastIfNotMatched ? retVal : default(TSource);
        }

        /// <summary>
        /// Projects each element of a sequence into a new form then returns all results which are not null.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
        /// <typeparam name="TResult">The type of the value returned by <paramref name="selector"/>.</typeparam>
        /// <param name="source">A sequence of values to invoke a transform function on.</param>
        /// <param name="selector">A transform function to apply to each element.</param>
        /// <returns>An System.Collections.Generic.IEnumerable`1 whose elements are the result
        /// of invoking the transform function on each element of <paramref name="source"/> that are not null.</returns>
        public static IEnumerable<TResult> SelectNotNull<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, TResult> selector)
        {
            // If TResult is a non-nullable value type, the != null test is always true and nothing
            // is dropped.
            return source.Select(selector).Where(item => item != null);
        }

        /// <summary>
        /// Projects each element of a sequence into a new form then returns all results which are not null.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
        /// <typeparam name="TResult">The type of the value returned by <paramref name="selector"/>.</typeparam>
        /// <param name="source">A sequence of values to invoke a transform function on.</param>
        /// <param name="selector">A transform function to apply to each element.</param>
        /// <returns>An System.Collections.Generic.IEnumerable`1 whose elements are the result
        /// of invoking the transform function on each element of <paramref name="source"/> that are not null.</returns>
        public static IEnumerable<TResult> SelectNotNull<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, TResult?> selector) where TResult : struct
        {
            // A boxed Nullable with a value is the boxed underlying value, so Cast<TResult>
            // unboxes each kept item.
            return source.Select(selector).Where(item => item.HasValue).Cast<TResult>();
        }

        /// <summary>
        /// Projects each element of a sequence into a new form then returns all results which are not null.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
        /// <typeparam name="TResult">The type of the value returned by <paramref name="selector"/>.</typeparam>
        /// <param name="source">A sequence of values to invoke a transform function on.</param>
        /// <param name="selector">A transform function to apply to each element; the second parameter of the function represents the index of the source element.</param>
        /// <returns>An System.Collections.Generic.IEnumerable`1 whose elements are the result
        /// of invoking the transform function on each element of <paramref name="source"/> that are not null.</returns>
        public static IEnumerable<TResult> SelectNotNull<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, int, TResult> selector)
        {
            // The index passed to selector counts every source element, including those whose
            // result is dropped.
            return source.Select(selector).Where(item => item != null);
        }

        /// <summary>
        /// Projects each element of a sequence into a new form then returns all results which are not null.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
        /// <typeparam name="TResult">The type of the value returned by <paramref name="selector"/>.</typeparam>
        /// <param name="source">A sequence of values to invoke a transform function on.</param>
        /// <param name="selector">A transform function to apply to each element; the second parameter of the function represents the index of the source element.</param>
        /// <returns>An System.Collections.Generic.IEnumerable`1 whose elements are the result
        /// of invoking the transform function on each element of <paramref name="source"/> that are not null.</returns>
        public static IEnumerable<TResult> SelectNotNull<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, int, TResult?> selector) where TResult : struct
        {
            return source.Select(selector).Where(item => item.HasValue).Cast<TResult>();
        }

        /// <summary>
        /// Determines if a sequence has unique items based on a predicate. Returns a sequence of unique values
        /// from a sequence.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
        /// <param name="source">A sequence of unique values from a sequence.</param>
        /// <param name="predicate">The predicate used to determine equality of <paramref name="TSource"/>.</param>
        /// <returns>A new instance of <see cref="IEnumerable{TSource}"/> of the unique values in <paramref name="source"/>.</returns>
        public static IEnumerable<TSource> Distinct<TSource>(this IEnumerable<TSource> source,
            Func<TSource, TSource, bool> predicate)
        {
            // Distinct looks items up by the comparer's GetHashCode as well as by the predicate.
            return source.Distinct(new PredicateEqualityComparer<TSource>(predicate));
        }

        /// <summary>
        /// Determines if a sequence has unique items based on a key selector. Returns a sequence of unique values
        /// from a sequence.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
        /// <typeparam name="TKey">The type of the unique key used to determine equality of <paramref name="TSource"/>.</typeparam>
        /// <param name="source">A sequence of unique values from a sequence.</param>
        /// <param name="selector">The key used to determine equality of <typeparamref name="TSource"/>.</param>
        /// <returns>A new instance of <see cref="IEnumerable{TSource}"/> of the unique values in <paramref name="source"/>.</returns>
        public static IEnumerable<TSource> Distinct<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> selector)
            where TKey : IEquatable<TKey>
        {
            return source.Distinct(new SelectorEqualityComparer<TSource, TKey>(selector));
        }

        /// <summary>
        /// Determines if two sequence are the same, performing action when items are differnet.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <paramref name="first"/> and <paramref name="second"/>.</typeparam>
        /// <param name="first">The first sequence to compare.</param>
        /// <param name="second">The second sequence to compare.</param>
        /// <param name="addAction">Action to call if <paramref name="second"/> items not in <paramref name="first"/>.</param>
        /// <param name="removeAction">Action to call if <paramref name="first"/> items not in <paramref name="second"/>.</param>
        /// <returns>True if both sequences are the same, false otherwise.</returns>
        public static bool SequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second,
            Action<T> addAction, Action<T> removeAction)
        {
            return SequenceEqual(first, second, null, addAction, removeAction);
        }

        /// <summary>
        /// Determines if two sequence are the same, performing action when items are differnet.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <paramref name="first"/> and <paramref name="second"/>.</typeparam>
        /// <param name="first">The first sequence to compare.</param>
        /// <param name="second">The second sequence to compare.</param>
        /// <param name="comparer">The comparer to use for <paramref name="first"/> to determine if <paramref name="second"/> items are the same.</param>
        /// <param name="addAction">Action to call if <paramref name="second"/> items not in <paramref name="first"/>.</param>
        /// <param name="removeAction">Action to call if <paramref name="first"/> items not in <paramref name="second"/>.</param>
        /// <returns>True if both sequences are the same, false otherwise.</returns>
        public static bool SequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second,
            IEqualityComparer<T> comparer, Action<T> addAction, Action<T> removeAction)
        {
            // The actions run only when the sequences differ, all additions before all removals. A
            // reordering can return false without calling any action; see the comparer overload
            // below.
            if (SequenceEqual(first, second, comparer, out IEnumerable<T> additions, out IEnumerable<T> removals))
            {
                return true;
            }

            foreach (var addition in additions)
            {
                addAction(addition);
            }

            foreach (var removal in removals)
            {
                removeAction(removal);
            }

            return false;
        }

        /// <summary>
        /// Determines if two sequence are the same, additions and removals are returned.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <paramref name="first"/> and <paramref name="second"/>.</typeparam>
        /// <param name="first">The first sequence to compare.</param>
        /// <param name="second">The second sequence to compare.</param>
        /// <param name="additions">Output <see cref="IEnumerable{T}"/> instance of items to be added.</param>
        /// <param name="removals">Output <see cref="IEnumerable{T}"/> instance of removals.</param>
        /// <returns>True if both sequences are the same, false otherwise.</returns>
        public static bool SequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second,
            out IEnumerable<T> additions, out IEnumerable<T> removals)
        {
            return SequenceEqual(first, second, null, out additions, out removals);
        }

        /// <summary>
        /// Determines if two sequence are the same, additions and removals are returned.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <paramref name="first"/> and <paramref name="second"/>.</typeparam>
        /// <param name="first">The first sequence to compare.</param>
        /// <param name="second">The second sequence to compare.</param>
        /// <param name="comparer">The comparer to use for <paramref name="first"/> to determine if <paramref name="second"/> items are the same.</param>
        /// <param name="additions">Output <see cref="IEnumerable{T}"/> instance of items to be added.</param>
        /// <param name="removals">Output <see cref="IEnumerable{T}"/> instance of removals.</param>
        /// <returns>True if both sequences are the same, false otherwise.</returns>
        public static bool SequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second,
            IEqualityComparer<T> comparer, out IEnumerable<T> additions, out IEnumerable<T> removals)
        {
            // Null and empty are treated the same. When only one side is empty, the other sequence
            // itself, not a copy, is returned as the additions or removals. Any() starts an
            // enumeration that the comparison below repeats.
            if (first == null || !first.Any())
            {
                removals = Enumerable.Empty<T>();

                if (second == null || !second.Any())
                {
                    additions = Enumerable.Empty<T>();
                    return true;
                }

                additions = second;
                return false;
            }

            if (second == null || !second.Any())
            {
                additions = Enumerable.Empty<T>();
                removals = first;
                return false;
            }

            if (comparer == null)
            {
                comparer = EqualityComparer<T>.Default;
            }

            var foundDifference = false;
            using (var e = first.GetEnumerator())
            {
                using (var e2 = second.GetEnumerator())
                {
                    // These are sets, so a repeated value is reported once: a, a, c against c
                    // yields the single removal a.
                    var addition = new HashSet<T>(comparer);
                    var removal = new HashSet<T>(comparer);

                    while (true)
                    {
                        bool movedPrevious, movedNow;

                        // The non-short-circuit | and & make both enumerators advance on every
                        // pass; with || the second would stall whenever the first moved.
                        if ((movedPrevious = e.MoveNext()) | (movedNow = e2.MoveNext()))
                        {
                            // Items are compared by position. Once one side runs out, every
                            // remaining item on the other side counts as a difference.
                            if (!(movedPrevious & movedNow) || !comparer.Equals(e.Current, e2.Current))
                            {
                                foundDifference = true;

                                // An item from first cancels a pending addition of an equal item
                                // from second, and the reverse. Moved items drop out, so a, b
                                // against b, a returns false with both outputs empty.
                                if (movedPrevious && !addition.Remove(e.Current))
                                {
                                    removal.Add(e.Current);
                                }

                                if (movedNow && !removal.Remove(e2.Current))
                                {
                                    addition.Add(e2.Current);
                                }
                            }

                            continue;
                        }
                        break;
                    }

                    additions = addition;
                    removals = removal;
                    return !foundDifference;
                }
            }
        }

        /// <summary>
        /// Determines if two sequences are the same, performing a subsequent action based on
        /// additions, removals and changes. This compares based on a key selector.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <paramref name="first"/> and <paramref name="second"/>.</typeparam>
        /// <typeparam name="TKey">The key used to differentiate, e.g. index</typeparam>
        /// <param name="first">The first sequence to compare.</param>
        /// <param name="second">The second sequence to compare.</param>
        /// <param name="keySelector">A key selector used to differentiate items, e.g. index for a list type.</param>
        /// <param name="comparer">The comparer to use for <paramref name="first"/> to determine if <paramref name="second"/> items are the same.</param>
        /// <param name="addAction">Action to call if <paramref name="second"/> items not in <paramref name="first"/>.</param>
        /// <param name="removeAction">Action to call if <paramref name="first"/> items not in <paramref name="second"/>.</param>
        /// <param name="changeAction">Action to call for items whose key is in both sequences but whose value changed.</param>
        /// <returns>True if both sequences are the same, false otherwise.</returns>
        public static bool SequenceEqual<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second,
            Func<T, TKey> keySelector, IEqualityComparer<T> comparer,
            Action<T> addAction, Action<T> removeAction, Action<T> changeAction)
        {
            // The actions run additions, then removals, then changes, and only when the sequences
            // differ.
            IEnumerable<T> additions, removals, changes;
            if (SequenceEqual(first, second, keySelector, comparer, out additions, out removals, out changes))
            {
                return true;
            }

            foreach (var addition in additions)
            {
                addAction(addition);
            }

            foreach (var removal in removals)
            {
                removeAction(removal);
            }

            foreach (var change in changes)
            {
                changeAction(change);
            }

            return false;
        }

        /// <summary>
        /// Determines if two sequences are the same, returning sequence of additions, removals and changes.
        /// This compares based on a key selector.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <paramref name="first"/> and <paramref name="second"/>.</typeparam>
        /// <typeparam name="TKey">The key used to differentiate, e.g. index</typeparam>
        /// <param name="first">The first sequence to compare.</param>
        /// <param name="second">The second sequence to compare.</param>
        /// <param name="keySelector">A key selector used to differentiate items, e.g. index for a list type.</param>
        /// <param name="comparer">The comparer to use for <paramref name="first"/> to determine if <paramref name="second"/> items are the same.</param>
        /// <param name="additions">Output <see cref="IEnumerable{T}"/> instance of items to be added.</param>
        /// <param name="removals">Output <see cref="IEnumerable{T}"/> instance of removals.</param>
        /// <param name="changes">Output <see cref="IEnumerable{T}"/> instance of changes.</param>
        /// <returns>True if both sequences are the same, false otherwise.</returns>
        public static bool SequenceEqual<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> keySelector, IEqualityComparer<T> comparer,
            out IEnumerable<T> additions, out IEnumerable<T> removals, out IEnumerable<T> changes)
        {
            // Null and empty are treated the same, as in the overload above.
            if (first == null || !first.Any())
            {
                changes = Enumerable.Empty<T>();
                removals = Enumerable.Empty<T>();

                if (second == null || !second.Any())
                {
                    additions = Enumerable.Empty<T>();
                    return true;
                }

                additions = second;
                return false;
            }

            if (second == null || !second.Any())
            {
                additions = Enumerable.Empty<T>();
                changes = Enumerable.Empty<T>();
                removals = first;
                return false;
            }

            if (comparer == null)
            {
                comparer = EqualityComparer<T>.Default;
            }

            var foundDifference = false;
            using (var e = first.GetEnumerator())
            {
                using (var e2 = second.GetEnumerator())
                {
                    // Pending items are keyed by keySelector with the default key comparer;
                    // comparer only judges elements. A key repeated among unmatched items of one
                    // side makes Add throw ArgumentException.
                    var addition = new Dictionary<TKey, T>();
                    var removal = new Dictionary<TKey, T>();
                    var changed = new List<T>();

                    while (true)
                    {
                        bool movedPrevious, movedNow;

                        if ((movedPrevious = e.MoveNext()) | (movedNow = e2.MoveNext()))
                        {
                            if (!(movedPrevious & movedNow) || !comparer.Equals(e.Current, e2.Current))
                            {
                                foundDifference = true;
                                if (movedPrevious)
                                {
                                    var key = keySelector(e.Current);

                                    // A key seen on both sides is a change when its elements
                                    // differ. changes always holds the element from second,
                                    // whichever side came last. Keyed by letter, A1, B1 against
                                    // B1, A2 returns false with change A2 and no additions or
                                    // removals.
                                    if (addition.TryGetValue(key, out T data))
                                    {
                                        addition.Remove(key);

                                        if (!comparer.Equals(data, e.Current))
                                        {
                                            changed.Add(data);
                                        }
                                    }
                                    else
                                    {
                                        removal.Add(key, e.Current);
                                    }
                                }

                                if (movedNow)
                                {
                                    var key = keySelector(e2.Current);

                                    if (removal.TryGetValue(key, out T data))
                                    {
                                        removal.Remove(key);

                                        if (!comparer.Equals(data, e2.Current))
                                        {
                                            changed.Add(e2.Current);
                                        }
                                    }
                                    else
                                    {
                                        addition.Add(key, e2.Current);
                                    }
                                }
                            }

                            continue;
                        }
                        break;
                    }

                    // These are views over the dictionaries, so their order is not guaranteed to
                    // follow sequence order.
                    additions = addition.Values;
                    removals = removal.Values;
                    changes = changed;
                    return !foundDifference;
                }
            }
        }

        /// <summary>
        /// Split an list into a list of lists with a maximum number of items in each.
        /// </summary>
        /// <typeparam name="T">The type of the item.</typeparam>
        /// <param name="source">The source list.</param>
        /// <param name="chunkSize">The max size of sub lists.</param>
        /// <returns>A new instance of <see cref="IEnumerable{IEnumerable{T}}"/> of sub lists.</returns>
        public static IEnumerable<IEnumerable<T>> ChunkBy<T>(this IEnumerable<T> source, int chunkSize)
        {
            // GroupBy and ToList buffer the whole source. 5 items with chunkSize 2 gives chunks of
            // 2, 2 and 1. chunkSize 0 throws DivideByZeroException once there is an item.
            return source.Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
        /// <summary>
        /// Returns a new <see cref="ICollection{T}"/> of unaltered <see cref="ICollection{T}"/> containing all
        /// possible permutations of the items within this collection.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="list">The items whose permrmutations to calculate.</param>
        /// <returns>A new instance of <see cref="ICollection{ICollection}"/> Containing
        /// all possible permutations of the items within <paramref name="list"/>.</returns>
        public static ICollection<ICollection<T>> Permutations<T>(this IEnumerable<T> list)
        {
            // The result holds n! lists, and an empty source yields an empty collection, not one
            // empty permutation. Items are removed by position, so equal items give repeated
            // permutations.
            List<ICollection<T>> perm = new List<ICollection<T>>();
            int x = 0;
            foreach (T item in list)
            {
                // A fresh copy for each item, so the recursion and the Add below never change list
                // or another permutation. list is enumerated again on every pass.
                List<T> rest = new List<T>(list);
                if (rest.Count == 1)
                {
                    perm.Add(rest);
                    // A single item is its own only permutation, and break stops the outer loop
                    // after it.
                    break;
                }

                rest.RemoveAt(x);
                foreach (ICollection<T> restPerm in Permutations<T>(rest))
                {
                    // The chosen item goes last, so for a, b, c the first result is c, b, a.
                    restPerm.Add(item);
                    perm.Add(restPerm);
                }

                x++;
            }

            return perm;
        }

        /// <summary>
        /// A new array of the first length items.
        /// </summary>
        public static T[] Copy<T>(this T[] source, int length)
        {
            var result = new T[length];
            Array.Copy(source, result, length);
            return result;
        }
    }
}
