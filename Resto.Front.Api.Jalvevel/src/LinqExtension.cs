/*
 * Splits a sequence into consecutive groups of at most maxItems items, keeping their order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.Jalvevel
{
    internal static class LinqExtension
    {
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> items, int maxItems)
        {
            return items.Select((item, index) => new { item, index })
                .GroupBy(x => x.index / maxItems)
                .Select(g => g.Select(x => x.item));
        }
    }
}
