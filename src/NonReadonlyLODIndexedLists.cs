using System.Collections.Generic;

namespace DynamicLoadingKit
{
    /// <summary>
    /// One plain list per level of detail, for working lists that are never handed out read-only
    /// (for example cells waiting for chunks to be attached or detached).
    /// </summary>
    /// <typeparam name="T"> The type of the items in the lists. </typeparam>
    internal class NonReadonlyLODIndexedLists<T> : LODIndexedLists<T>
    {
        #region Fields
        internal List<T>[] lists;
        #endregion

        #region Constructors
        /// <param name="lods"> The number of levels of detail, one list each. </param>
        internal NonReadonlyLODIndexedLists(int lods)
        {
            lists = new List<T>[lods];
            for (int lod = 0; lod < lods; ++lod)
                lists[lod] = new List<T>();
        }
        #endregion

        #region Properties
        internal override List<T> this[int lod]
        {
            get { return lists[lod]; }
        }

        internal override int Length
        {
            get { return lists.Length; }
        }
        #endregion
    }
}
