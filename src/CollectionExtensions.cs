/*
 * An extension that treats a null or an empty sequence alike.
 */
using System.Collections.Generic;
using System.Linq;

public static class CollectionExtensions
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
    {
        return source == null || !source.Any();
    }
}
