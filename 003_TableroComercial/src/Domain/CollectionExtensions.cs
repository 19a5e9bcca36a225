using System;
using System.Collections.Generic;
using System.Linq;

namespace Tablero_Comercial.Domain
{
    /// <summary>
    /// Extension methods over the lists the reports walk in groups.
    /// </summary>
    internal static class CollectionExtensions
    {
        /// <summary>
        /// Elements from the start until the first one that meets the condition, which is left
        /// out: with keys A, A, B and the condition "key is not A" it gives the two A's.
        /// </summary>
        public static IEnumerable<T> TakeUntil<T>(this IEnumerable<T> source, Func<T, bool> predicate) => source.TakeWhile(item => !predicate(item));

        /// <summary>
        /// Sets the value of the key (replacing one it had) and returns the same dictionary, so
        /// it can be built inside an argument.
        /// </summary>
        public static Dictionary<TKey, TValue> SetItems<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
            return dictionary;
        }
    }
}
