using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TorroLor.Utils.Collections
{
    public static class CollectionUtils
    {
        /// <summary>
        /// Read-only view, not a copy: later changes to the list show through it, and writes
        /// through it throw NotSupportedException.
        /// </summary>
        public static IList<T> ToImmutable<T>(this IList<T> list)
        {
            return new ReadOnlyCollection<T>(list);
        }

        /// <summary>
        /// Read-only view of the dictionary, as for lists.
        /// </summary>
        public static IDictionary<TKey, TValue> ToImmutable<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return new ReadOnlyDictionary<TKey, TValue>(dictionary);
        }

        /// <summary>
        /// Shallow copy, so callers can't change the array it was taken from; null stays null.
        /// </summary>
        public static T[] Copy<T>(this T[] array)
        {
            return array == null ? null : (T[])array.Clone();
        }
    }
}
