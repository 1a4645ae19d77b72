using System.Collections.Generic;

namespace DynamicLoadingKit
{
    /// <summary>
    /// One list per level of detail, indexed by the zero-based LOD.
    /// </summary>
    /// <typeparam name="T"> The type of the items in the lists. </typeparam>
    internal abstract class LODIndexedLists<T>
    {
        #region Properties
        /// <summary>
        /// The list of the zero-based LOD. Changes made to it are changes to this container.
        /// </summary>
        internal abstract List<T> this[int lod] { get; }

        /// <summary>
        /// The number of levels of detail, which is the number of lists.
        /// </summary>
        internal abstract int Length { get; }

        /// <summary>
        /// True when no list holds an item.
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                for (int lod = 0; lod < Length; ++lod)
                {
                    if (this[lod].Count > 0)
                        return false;
                }
                return true;
            }
        }
        #endregion
    }
}
