// Replacement for the InfiniTec library: the sequence helpers of InfiniTec.Collection.Generic.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace InfiniTec.Collection.Generic
{
    public static class EnumerableExtension
    {
        /// <summary>
        /// Runs the query once and keeps its result.
        /// </summary>
        public static IReadOnlyList<T> Execute<T>(this IEnumerable<T> source) => source.ToList();

        /// <summary>
        /// Keeps a sequence that is already a collection; runs any other into a list.
        /// </summary>
        public static IReadOnlyCollection<T> MaterializeIfRequired<T>(this IEnumerable<T> source) =>
            source as IReadOnlyCollection<T> ?? source.ToList();

        public static IReadOnlyCollection<T> MaterializeOrEmpty<T>(this IEnumerable<T> source) =>
            source == null ? new T[0] : source.MaterializeIfRequired();

        /// <summary>
        /// Whether the collection is null or holds no item.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IReadOnlyCollection<T> source) => source == null || source.Count == 0;

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

        public static void Foreach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
        }

        public static IEnumerable<T> NotNull<T>(this IEnumerable<T> source) where T : class => source.Where(item => item != null);

        /// <summary>
        /// The items whose selected value is not null.
        /// </summary>
        public static IEnumerable<T> NotNull<T>(this IEnumerable<T> source, Func<T, object> selector) => source.Where(item => selector(item) != null);

        public static Queue<T> ToQueue<T>(this IEnumerable<T> source) => new Queue<T>(source);

        /// <summary>
        /// The first item of each key, in the order of the source.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
        {
            var seen = new HashSet<TKey>(comparer ?? EqualityComparer<TKey>.Default);
            return source.Where(item => seen.Add(keySelector(item)));
        }

        /// <summary>
        /// The source in consecutive parts of at most size items.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> source, int size)
        {
            var part = new List<T>(size);
            foreach (var item in source)
            {
                part.Add(item);
                if (part.Count < size) continue;
                yield return part;
                part = new List<T>(size);
            }
            if (part.Count > 0) yield return part;
        }

        /// <summary>
        /// Splits the source into the items that match the predicate and those that do not.
        /// </summary>
        public static TResult Cluster<T, TResult>(this IEnumerable<T> source, Func<T, bool> predicate, Func<IReadOnlyList<T>, IReadOnlyList<T>, TResult> resultSelector)
        {
            var matching = new List<T>();
            var nonMatching = new List<T>();
            foreach (var item in source) (predicate(item) ? matching : nonMatching).Add(item);
            return resultSelector(matching, nonMatching);
        }

        /// <summary>
        /// Every outer item with each inner item of its key, or with the default when it has none.
        /// </summary>
        public static IEnumerable<TResult> LeftOuterJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner,
            Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector, IEqualityComparer<TKey> comparer = null)
        {
            var lookup = inner.ToLookup(innerKeySelector, comparer);
            return outer.SelectMany(o => lookup[outerKeySelector(o)].DefaultIfEmpty(), resultSelector);
        }

        public static IEnumerable<Tuple<TOuter, TInner>> LeftOuterJoin<TOuter, TInner, TKey>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner,
            Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, IEqualityComparer<TKey> comparer = null) =>
            outer.LeftOuterJoin(inner, outerKeySelector, innerKeySelector, Tuple.Create, comparer);

        /// <summary>
        /// The left outer join, then each inner item whose key no outer item has, with the default.
        /// </summary>
        public static IEnumerable<TResult> FullOuterJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner,
            Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector, IEqualityComparer<TKey> comparer = null)
        {
            var outerItems = outer.ToList();
            var innerItems = inner.ToList();
            var outerKeys = new HashSet<TKey>(outerItems.Select(outerKeySelector), comparer ?? EqualityComparer<TKey>.Default);
            return outerItems.LeftOuterJoin(innerItems, outerKeySelector, innerKeySelector, resultSelector, comparer)
                .Concat(innerItems.Where(i => !outerKeys.Contains(innerKeySelector(i))).Select(i => resultSelector(default(TOuter), i)));
        }

        public static IEnumerable<Tuple<TOuter, TInner>> FullOuterJoin<TOuter, TInner, TKey>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner,
            Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, IEqualityComparer<TKey> comparer = null) =>
            outer.FullOuterJoin(inner, outerKeySelector, innerKeySelector, Tuple.Create, comparer);

        /// <summary>
        /// Removes every item that matches the predicate; gives how many were removed.
        /// </summary>
        public static int Remove<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            var matches = collection.Where(predicate).ToList();
            foreach (var item in matches) collection.Remove(item);
            return matches.Count;
        }

        public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key) => dictionary.TryRemove(key, out _);

        public static T Read<T>(this ReaderWriterLockSlim @lock, Func<T> read)
        {
            @lock.EnterReadLock();
            try { return read(); }
            finally { @lock.ExitReadLock(); }
        }

        public static void Read(this ReaderWriterLockSlim @lock, Action read) => @lock.Read(() => { read(); return true; });

        public static T Write<T>(this ReaderWriterLockSlim @lock, Func<T> write)
        {
            @lock.EnterWriteLock();
            try { return write(); }
            finally { @lock.ExitWriteLock(); }
        }

        public static void Write(this ReaderWriterLockSlim @lock, Action write) => @lock.Write(() => { write(); return true; });
    }
}
