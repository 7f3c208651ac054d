/*
 * Adds a zero-based linear search to any sequence, returning the first match's position or -1, so
 * an empty sequence gives -1.
 */
using System;
using System.Collections.Generic;

namespace Tordavia.FCM.Utils.Extensions
{
    internal static class IEnumerableExtension
    {
        public static int IndexOf<T>(this IEnumerable<T> source, T value)
        {
            int index = 0;
            // The default comparer uses IEquatable<T> when T implements it, so WebcamInfo items
            // match by MonikerString.
            var comparer = EqualityComparer<T>.Default;
            foreach (T item in source)
            {
                if (comparer.Equals(item, value)) return index;
                index++;
            }
            return -1;
        }

        public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> fn)
        {
            int index = 0;
            foreach (T item in source)
            {
                if (fn.Invoke(item)) return index;
                index++;
            }
            return -1;
        }
    }
}
