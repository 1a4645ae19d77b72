namespace DynamicLoadingKit
{
    /// <summary>
    /// The pool a multi chunk grid pool keeps for one cell: room for a fixed number of objects,
    /// allocated up front.
    /// </summary>
    /// <typeparam name="T"> The type of the objects in the pool. </typeparam>
    internal class FixedSizeMultiChunkPool<T>
        where T : class
    {
        #region Fields
        private readonly T[] pool;
        #endregion

        #region Constructors
        /// <param name="poolSize"> The number of objects the pool has room for. </param>
        internal FixedSizeMultiChunkPool(int poolSize)
        {
            pool = new T[poolSize];
        }
        #endregion
    }
}
