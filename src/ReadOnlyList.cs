using System.Collections;
using System.Collections.Generic;

namespace DynamicLoadingKit
{
    /// <summary>
    /// A list that code outside this assembly can count, index and enumerate but not change.
    /// Changes go through the internal Add and Clear, or through the internal list itself, which
    /// other containers may share (see <see cref="ReadOnlyLODIndexedLists{T}"/>).
    /// </summary>
    /// <typeparam name="T"> The type of the items in the list. </typeparam>
    public class ReadOnlyList<T> : IEnumerable<T>
    {
        #region Fields
        internal List<T> list;
        #endregion

        #region Constructors
        /// <param name="capacity"> The number of items the list holds before it has to grow. </param>
        internal ReadOnlyList(int capacity)
        {
            list = new List<T>(capacity);
        }
        #endregion

        #region Properties
        public int Count
        {
            get { return list.Count; }
        }

        public T this[int index]
        {
            get { return list[index]; }
        }
        #endregion

        #region Methods
        internal void Add(T item)
        {
            list.Add(item);
        }

        internal void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Returns the list's struct enumerator, so a foreach over this list does not allocate.
        /// </summary>
        public List<T>.Enumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
        #endregion
    }
}
