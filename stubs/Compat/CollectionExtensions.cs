// Stand-in for .NET members that net48 lacks: Dictionary.GetValueOrDefault,
// Dictionary.Remove(key, out value) and Enumerable.MinBy.
namespace System.Collections.Generic
{
    public static class CollectionExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out TValue value) ? value : default;

        /// <summary>Removes the key and hands back its value; false (and default) when absent.</summary>
        public static bool Remove<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, out TValue value)
            => dictionary.TryGetValue(key, out value) ? dictionary.Remove(key) : false;
    }
}

namespace System.Linq
{
    public static class EnumerableExtensions
    {
        /// <summary>The first element with the smallest key; default for an empty sequence of a nullable type.</summary>
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            using IEnumerator<TSource> e = source.GetEnumerator();
            if (!e.MoveNext())
            {
                if (default(TSource) == null) return default;
                throw new InvalidOperationException("Sequence contains no elements");
            }

            TSource best = e.Current;
            TKey bestKey = keySelector(best);
            while (e.MoveNext())
            {
                TKey key = keySelector(e.Current);
                if (comparer.Compare(key, bestKey) >= 0) continue;
                best = e.Current;
                bestKey = key;
            }
            return best;
        }
    }
}
