/*
 * Returns a new array holding only the elements that differ from default(T), in their original
 * order; for example {0, 3, 0, 5} becomes {3, 5}.
 */
using System;

namespace Quavono.Framework
{
    public static class ArrayExtensions
    {        
        public static T[] Trim<T>(this T[] array) where T : struct
        {
            int cnt = 0;

            foreach (T item in array)
            {
                if (!item.Equals(default(T)))
                {
                    cnt++;
                }
            }

            // The counting pass sizes the result exactly, and the copying pass then fills it.
            T[] trimmed = new T[cnt];
            int pos = 0;
            foreach (T item in array)
            {
                if (!item.Equals(default(T)))
                {
                    trimmed[pos] = item;
                    pos++;
                }
            }

            return trimmed;
        }
    }
}
