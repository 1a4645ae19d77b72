using System.Collections.Generic;

namespace DynamicLoadingKit
{
    /// <summary>
    /// One list per level of detail, each also available as a <see cref="ReadOnlyList{T}"/> that
    /// can be handed to listeners and transition controllers. Both views of a LOD share one
    /// storage: adding through this[lod] shows up in GetReadOnlyList(lod), and clearing the
    /// read-only list empties this[lod].
    /// </summary>
    /// <typeparam name="T"> The type of the items in the lists. </typeparam>
    internal class ReadOnlyLODIndexedLists<T> : LODIndexedLists<T>
    {
        #region Constants
        /// <summary>
        /// The capacity each LOD list starts with; lists grow past it as needed.
        /// </summary>
        private const int INITIAL_CAPACITY = 25;
        #endregion

        #region Fields
        internal ReadOnlyList<T>[] lists;
        #endregion

        #region Constructors
        /// <param name="lods"> The number of levels of detail, one list each. </param>
        internal ReadOnlyLODIndexedLists(int lods)
        {
            lists = new ReadOnlyList<T>[lods];
            for (int lod = 0; lod < lods; ++lod)
                lists[lod] = new ReadOnlyList<T>(INITIAL_CAPACITY);
        }
        #endregion

        #region Properties
        internal override List<T> this[int lod]
        {
            get { return lists[lod].list; }
        }

        internal override int Length
        {
            get { return lists.Length; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The read-only view of the zero-based LOD's list; it shares storage with this[lod].
        /// </summary>
        internal ReadOnlyList<T> GetReadOnlyList(int lod)
        {
            return lists[lod];
        }

        /// <summary>
        /// The number of LODs whose list holds at least one item, which is the number of batches
        /// an operation over all LODs runs.
        /// </summary>
        internal int NumLODsWithItems()
        {
            int lodsWithItems = 0;
            for (int lod = 0; lod < lists.Length; ++lod)
            {
                if (lists[lod].Count > 0)
                    ++lodsWithItems;
            }
            return lodsWithItems;
        }

        /// <summary>
        /// Empties every LOD's list.
        /// </summary>
        internal void ClearAll()
        {
            for (int lod = 0; lod < lists.Length; ++lod)
                lists[lod].Clear();
        }
        #endregion
    }
}
