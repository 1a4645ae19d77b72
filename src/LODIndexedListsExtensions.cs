namespace DynamicLoadingKit
{
    internal static class LODIndexedListsExtensions
    {
        /// <summary>
        /// True when no element of the array holds an item in any of its lists. For the LOD
        /// transition lists (indexed [to LOD][from LOD]) this means no transition is waiting.
        /// </summary>
        internal static bool IsEmpty<T>(this ReadOnlyLODIndexedLists<T>[] lodIndexedLists)
        {
            for (int i = 0; i < lodIndexedLists.Length; ++i)
            {
                if (!lodIndexedLists[i].IsEmpty)
                    return false;
            }
            return true;
        }
    }
}
