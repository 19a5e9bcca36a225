using System;
using System.Collections.Generic;
using System.Linq;

namespace Tablero_Comercial.Domain
{
    static class ReporteroAvanzado
    {
        /// <summary>
        /// Maps every element and keeps one of each distinct result, sorted: two results are the
        /// same when all their public properties hold the same values, and the order follows
        /// those values in declaration order (e.g. warehouse name first).
        /// </summary>
        public static List<TResult> ReturnUniqueListFromIEnumerableByLambda<TSource, TResult>(IEnumerable<TSource> source, Func<TSource, TResult> selector, SortingForEnum sorting)
        {
            var properties = typeof(TResult).GetProperties();
            string Key(TResult item) => string.Join("\u001F", properties.Select(p => p.GetValue(item)));

            var unique = source.Select(selector).GroupBy(Key).Select(group => group.First());
            return (sorting == SortingForEnum.ASC ? unique.OrderBy(Key) : unique.OrderByDescending(Key)).ToList();
        }
    }
}
