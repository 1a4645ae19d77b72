using System.Collections.Generic;

namespace DynamicLoadingKit
{
    internal static class ArrayExtensions
    {
        /// <summary>
        /// True when every element equals the first one, so {4, 4, 4} is true and {4, 2, 4} is
        /// false. An empty array has no differing values and gives true. Floats are compared
        /// exactly.
        /// </summary>
        internal static bool AreAllValuesTheSame<T>(this T[] array)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;

            for (int i = 1; i < array.Length; ++i)
            {
                if (!comparer.Equals(array[i], array[0]))
                    return false;
            }
            return true;
        }
    }
}
