namespace DynamicLoadingKit
{
    /// <summary>
    /// The pool a multi chunk grid pool keeps for one cell. The grid pools only create it; nothing
    /// takes objects from it.
    /// </summary>
    /// <typeparam name="T"> The type of the objects in the pool. </typeparam>
    internal class FixedSizeMultiChunkPool<T>
        where T : class
    {
        #region Constructors
        /// <param name="poolSize"> The number of objects the grid pool asks room for; not kept. </param>
        internal FixedSizeMultiChunkPool(int poolSize)
        {
        }
        #endregion
    }
}
